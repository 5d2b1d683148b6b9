/*
 * Translates the visible texts of a WinForms control tree in place by walking its controls, tool
 * strip items, list and grid columns, and the designer components stored as fields. Apply starts
 * the walk and shares two collections with every helper: a list of ToolTip components found so
 * far, and a reference-based set of objects already handled, so shared menus or columns are
 * processed once. Every text goes through Translate, which tries the exact text, then the text
 * without mnemonic ampersands, then the text without a trailing ellipsis or colon. Input fields
 * and data-bound lists are skipped, and a text without a translation stays as it is.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Forms;

namespace WelnoTix.Localization.WinForms
{
    /// <summary>
    /// Traversiert Forms, Designer-Komponenten und Container-Menüs und ersetzt bekannte
    /// Texte eigenschaftsabhängig. Unbekanntes bleibt unverändert.
    /// </summary>
    public static class Localizer
    {
        /// <summary>
        /// DeclaredOnly returns only the fields a type declares itself, which is why
        /// ApplyComponents walks each base type in turn.
        /// </summary>
        private const BindingFlags InstanceFields =
            BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        /// <summary>Übersetzt ein Formular bzw. UserControl samt Unterelementen.</summary>
        public static void Apply(Control root)
        {
            // When L.IsGerman is true, the method returns before anything is read or written.
            if (L.IsGerman)
            {
                return;
            }

            // Components are handled before controls so that the root's ToolTips are already in
            // the list when its child controls look up their tooltip texts.
            var tooltips = new List<ToolTip>();
            // Reference equality keeps controls or items that override Equals from being mistaken
            // for one another.
            var done = new HashSet<object>(ReferenceEqualityComparer.Instance);
            ApplyComponents(root, tooltips, done);
            ApplyControl(root, tooltips, done);
        }

        /// <summary>Übersetzt Ad-hoc-Texte, z. B. MessageBox-Inhalte.</summary>
        public static string Translate(string text)
        {
            // Null becomes an empty string and an empty string is returned as is; neither is
            // looked up.
            if (string.IsNullOrEmpty(text))
            {
                return text ?? string.Empty;
            }

            // A non-null result from L.TryTranslate counts as a hit; an exact match is tried
            // first.
            if (L.TryTranslate(text) is { } translated)
            {
                return translated;
            }

            if (text.Contains('&'))
            {
                // A doubled "&&" stands for a literal ampersand, so it is parked as \x1 while
                // single mnemonic markers are removed, then restored: "&Datei" becomes "Datei", "A
                // && B" becomes "A & B". The translation returned carries no mnemonic.
                string plain = text.Replace("&&", "\x1").Replace("&", string.Empty).Replace("\x1", "&");
                if (L.TryTranslate(plain) is { } translatedPlain)
                {
                    return translatedPlain;
                }
            }

            // The length check keeps the stem non-empty; "Speichern..." looks up "Speichern" and,
            // on a hit such as "Save", returns "Save...".
            foreach (string suffix in new[] { "…", "...", ":" })
            {
                if (text.Length > suffix.Length && text.EndsWith(suffix, StringComparison.Ordinal) &&
                    L.TryTranslate(text[..^suffix.Length]) is { } stem)
                {
                    // A colon is put back as " :" when L.Language is "fr", and as ":" otherwise.
                    return stem + (suffix == ":" && L.Language == "fr" ? " :" : suffix);
                }
            }

            // The same string instance comes back when nothing matched, which ApplyStringItems
            // relies on.
            return text;
        }

        private static void ApplyControl(Control control, List<ToolTip> tooltips, HashSet<object> done)
        {
            // Depth-first walk; a control already in the set is skipped along with its whole
            // subtree.
            if (!done.Add(control))
            {
                return;
            }

            // Eingabefelder (Text, Datum, Zahl, editierbare ComboBox) und Browser zeigen
            // Nutzer- bzw. Laufzeitinhalte; ihr Text bleibt unverändert.
            if (control is not (TextBoxBase or NumericUpDown or DateTimePicker or WebBrowser) &&
                control is not ComboBox { DropDownStyle: not ComboBoxStyle.DropDownList })
            {
                // A ComboBox in DropDownList style still has its text translated; only editable
                // ones are left alone.
                SetIfChanged(control.Text, t => control.Text = t);
            }

            if (control is TextBox textBox)
            {
                SetIfChanged(textBox.PlaceholderText, t => textBox.PlaceholderText = t);
            }

            SetIfChanged(control.AccessibleName, t => control.AccessibleName = t);
            SetIfChanged(control.AccessibleDescription, t => control.AccessibleDescription = t);

            // Every ToolTip collected so far is asked for this control's text, including those
            // found in enclosing forms or user controls.
            foreach (ToolTip tip in tooltips)
            {
                SetIfChanged(tip.GetToolTip(control), t => tip.SetToolTip(control, t));
            }

            switch (control)
            {
                case ToolStrip toolStrip:
                    ApplyItems(toolStrip.Items, done);
                    break;
                case ListView listView:
                    foreach (ColumnHeader column in listView.Columns)
                    {
                        ApplyColumn(column, done);
                    }

                    foreach (ListViewGroup group in listView.Groups)
                    {
                        SetIfChanged(group.Header, t => group.Header = t);
                    }

                    break;
                case DataGridView grid:
                    foreach (DataGridViewColumn column in grid.Columns)
                    {
                        ApplyGridColumn(column, done);
                    }

                    break;
                // A list bound through DataSource shows its source's items; its Items can't be written.
                case ComboBox { DropDownStyle: ComboBoxStyle.DropDownList, DataSource: null } combo:
                    // Items are replaced only where they are strings whose translation differs.
                    ApplyStringItems(combo.Items);
                    break;
                case ListBox { DataSource: null } list:
                    if (list is CheckedListBox checkedList)
                    {
                        ApplyStringItems(checkedList.Items);
                    }
                    else
                    {
                        ApplyStringItems(list.Items);
                    }

                    break;
            }

            // The set check stops a context menu shared by several controls, or already reached as
            // a form field, from being handled again.
            if (control.ContextMenuStrip is { } menu && done.Add(menu))
            {
                ApplyItems(menu.Items, done);
            }

            if (control is ILocalizable localizable)
            {
                // The control receives Translate itself for texts this walk cannot reach, before
                // its children are visited.
                localizable.Localize(Translate);
            }

            if (control is UserControl or Form)
            {
                // Designer-Komponenten (ToolTips, Kontextmenüs, Spalten) liegen als Felder
                // im Formular bzw. UserControl.
                ApplyComponents(control, tooltips, done);
            }

            foreach (Control child in control.Controls)
            {
                ApplyControl(child, tooltips, done);
            }
        }

        private static void ApplyComponents(Control owner, List<ToolTip> tooltips, HashSet<object> done)
        {
            // The climb stops at UserControl, Form or Control, so only fields of the concrete
            // types and their own bases are read.
            for (Type? type = owner.GetType(); type != null && type != typeof(UserControl) &&
                 type != typeof(Form) && type != typeof(Control); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(InstanceFields))
                {
                    // Fields whose declared type is neither a Component nor a DataGridViewColumn
                    // are skipped without reading their value.
                    if (!typeof(Component).IsAssignableFrom(field.FieldType) &&
                        !typeof(DataGridViewColumn).IsAssignableFrom(field.FieldType))
                    {
                        continue;
                    }

                    object? value;
                    try
                    {
                        value = field.GetValue(owner);
                    }
                    catch
                    {
                        // A field that cannot be read is skipped and the walk continues.
                        continue;
                    }

                    switch (value)
                    {
                        case ToolTip tip:
                            if (!tooltips.Contains(tip))
                            {
                                tooltips.Add(tip);
                            }

                            break;
                        case ContextMenuStrip menu:
                            if (done.Add(menu))
                            {
                                ApplyItems(menu.Items, done);
                            }

                            break;
                        // Items with an Owner are reached through their strip; only items on no
                        // strip are handled here.
                        case ToolStripItem { Owner: null } orphan:
                            ApplyItem(orphan, done);
                            break;
                        case ColumnHeader column:
                            ApplyColumn(column, done);
                            break;
                        case DataGridViewColumn column:
                            ApplyGridColumn(column, done);
                            break;
                    }
                }
            }
        }

        private static void ApplyItems(ToolStripItemCollection items, HashSet<object> done)
        {
            foreach (ToolStripItem item in items)
            {
                ApplyItem(item, done);
            }
        }

        private static void ApplyItem(ToolStripItem item, HashSet<object> done)
        {
            if (!done.Add(item))
            {
                return;
            }

            // Text typed into a ToolStripTextBox or an editable ToolStripComboBox is kept.
            if (item is not (ToolStripTextBox or ToolStripComboBox { DropDownStyle: not ComboBoxStyle.DropDownList }))
            {
                SetIfChanged(item.Text, t => item.Text = t);
            }

            SetIfChanged(item.ToolTipText, t => item.ToolTipText = t);
            SetIfChanged(item.AccessibleName, t => item.AccessibleName = t);

            if (item is ToolStripComboBox { DropDownStyle: ComboBoxStyle.DropDownList, ComboBox.DataSource: null } combo)
            {
                ApplyStringItems(combo.Items);
            }

            // Nested drop-down items recurse through ApplyItems and share the same set.
            if (item is ToolStripDropDownItem { DropDownItems: { } sub })
            {
                ApplyItems(sub, done);
            }

            if (item is ToolStripControlHost { Control: { } hosted } && hosted is not ToolStrip)
            {
                // Apply starts a new walk with fresh ToolTip and done collections for the hosted
                // control; hosted ToolStrips are excluded.
                Apply(hosted);
            }
        }

        private static void ApplyColumn(ColumnHeader column, HashSet<object> done)
        {
            if (done.Add(column))
            {
                SetIfChanged(column.Text, t => column.Text = t);
            }
        }

        private static void ApplyGridColumn(DataGridViewColumn column, HashSet<object> done)
        {
            if (!done.Add(column))
            {
                return;
            }

            SetIfChanged(column.HeaderText, t => column.HeaderText = t);
            SetIfChanged(column.ToolTipText, t => column.ToolTipText = t);

            // Drop-down entries of an unbound combo column are translated like those of a list
            // box.
            if (column is DataGridViewComboBoxColumn { DataSource: null } combo)
            {
                ApplyStringItems(combo.Items);
            }
        }

        private static void ApplyStringItems(IList items)
        {
            for (int index = 0; index < items.Count; index++)
            {
                // Entries that are not strings are left as they are.
                if (items[index] is string text)
                {
                    string translated = Translate(text);
                    // The reference check is a quick exit for the unchanged case; writing back
                    // only on a real change leaves equal entries untouched.
                    if (!ReferenceEquals(translated, text) && translated != text)
                    {
                        items[index] = translated;
                    }
                }
            }
        }

        private static void SetIfChanged(string? text, Action<string> set)
        {
            // Null or empty properties are never assigned.
            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            string translated = Translate(text);
            // The setter runs only when the translated text differs.
            if (translated != text)
            {
                set(translated);
            }
        }
    }

    /// <summary>
    /// Steuerelement, das zusätzliche sichtbare Texte selbst lokalisiert.
    /// </summary>
    public interface ILocalizable
    {
        /// <summary>
        /// Receives Localizer.Translate and is called during the walk, before the implementing
        /// control's children are visited.
        /// </summary>
        void Localize(Func<string, string> translate);
    }
}
