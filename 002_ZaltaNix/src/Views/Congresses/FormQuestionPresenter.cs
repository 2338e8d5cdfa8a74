/*
 * Turns each form question into a WPF element whose event handlers read starting values from the
 * view model's Answers store, write edits back into it, and usually report the edit through a
 * callback. Build adds a title row for every type except Html and Image, then picks one builder
 * from the question's Type. Most builders first check that Configuration is the subtype they need
 * and return an empty StackPanel or Grid if it is not. Controls get their stored value before
 * their handlers are attached, so restoring a value does not write it back. The dynamic-matrix and
 * ranking builders keep local state and rebuild their whole panel after each structural change.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ZaltaNix.Helpers;
using ZaltaNix.Models;
using ZaltaNix.ViewModels;
using Wpf.Ui.Controls;
using TextBlock = Wpf.Ui.Controls.TextBlock;
using TextBox = Wpf.Ui.Controls.TextBox;

// ReSharper disable InconsistentNaming

namespace ZaltaNix.Views.Congresses;

/// <summary>
/// Builds interactive WPF controls for each <see cref="FormQuestionData"/> node.
/// Each builder writes directly into <see cref="FormViewModel.Answers"/>.
/// </summary>
public sealed class FormQuestionPresenter
{
    /// <summary>
    /// Shared answer store: every builder reads starting values from _viewModel.Answers and writes
    /// through its typed setters, keyed by the question's Name.
    /// </summary>
    private readonly FormViewModel _viewModel;
    /// <summary>
    /// Callback that handlers invoke with the question after they store its new value; the
    /// dynamic-matrix cell editors, add-row button, ranking buttons, signature pad and file picker
    /// do not call it.
    /// </summary>
    private readonly Action<FormQuestionData> _onAnswerChanged;

    /// <summary>
    /// Both arguments are stored as given; one presenter can build any number of questions against
    /// the same view model.
    /// </summary>
    public FormQuestionPresenter(FormViewModel viewModel, Action<FormQuestionData> onAnswerChanged)
    {
        _viewModel = viewModel;
        _onAnswerChanged = onAnswerChanged;
    }

    // ------------------------------------------------------------------ //
    // Entry point
    // ------------------------------------------------------------------ //

    public UIElement Build(FormQuestionData q)
    {
        // Outer container for one question, tagged with the question name and given a 16-pixel
        // bottom margin that separates it from the next question.
        var panel = new StackPanel { Margin = new Thickness(0, 0, 0, 16), Tag = q.Name };

        // Html/image types carry no question label — skip the header entirely.
        if (q.Type is not FormQuestionType.Html and not FormQuestionType.Image)
        {
            panel.Children.Add(BuildLabel(q));
        }

        // Tagbox reuses the checkbox list, so its answer is handled as an array just like
        // Checkbox. Any type not listed falls through to BuildUnknown, which shows a caption
        // instead of throwing.
        panel.Children.Add(q.Type switch
        {
            FormQuestionType.Boolean => BuildBoolean(q),
            FormQuestionType.Text => BuildText(q),
            FormQuestionType.Comment => BuildComment(q),
            FormQuestionType.Radiogroup => BuildChoiceList(q, useRadio: true),
            FormQuestionType.Checkbox => BuildChoiceList(q, useRadio: false),
            FormQuestionType.Tagbox => BuildChoiceList(q, useRadio: false),
            FormQuestionType.Dropdown => BuildDropdown(q),
            FormQuestionType.Rating => BuildRating(q),
            FormQuestionType.Multipletext => BuildMultipletext(q),
            FormQuestionType.Slider => BuildSlider(q),
            FormQuestionType.Matrix => BuildMatrix(q),
            FormQuestionType.Matrixdropdown => BuildMatrixDropdown(q),
            FormQuestionType.Matrixdynamic => BuildMatrixDynamic(q),
            FormQuestionType.Ranking => BuildRanking(q),
            FormQuestionType.Signaturepad => BuildSignaturepad(q),
            FormQuestionType.Html => BuildHtml(q),
            FormQuestionType.Image => BuildImage(q),
            FormQuestionType.File => BuildFile(q),
            _ => BuildUnknown(q)
        });

        return panel;
    }

    /// <summary>
    /// Title row: the question title in bold, followed by a red " *" only when IsRequired is true.
    /// </summary>
    private UIElement BuildLabel(FormQuestionData q)
    {
        var panel = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 4) };
        panel.Children.Add(new TextBlock
        {
            Text = q.Title,
            FontTypography = FontTypography.BodyStrong,
            TextWrapping = TextWrapping.Wrap,
        });
        // The asterisk brush is looked up under MlErrorBrush, with Brushes.Red passed as the
        // fallback.
        if (q.IsRequired)
        {
            panel.Children.Add(new TextBlock
            {
                Text = " *",
                Foreground = ResourceBrush.Get("MlErrorBrush", Brushes.Red),
                FontTypography = FontTypography.BodyStrong,
            });
        }

        return panel;
    }

    // ------------------------------------------------------------------ //
    // Question type builders
    // ------------------------------------------------------------------ //

    private UIElement BuildBoolean(FormQuestionData q)
    {
        // IsChecked is set in the initializer, before Checked and Unchecked are attached, so the
        // restored value does not fire a write.
        var toggle = new ToggleSwitch { IsChecked = _viewModel.Answers.GetBoolean(q.Name) };
        // Checked and Unchecked each store a fixed true or false and do not read the toggle's
        // state.
        toggle.Checked += (_, _) =>
        {
            _viewModel.Answers.SetBoolean(q.Name, true);
            _onAnswerChanged(q);
        };
        toggle.Unchecked += (_, _) =>
        {
            _viewModel.Answers.SetBoolean(q.Name, false);
            _onAnswerChanged(q);
        };
        return toggle;
    }

    /// <summary>
    /// Picks one of three editors from the Text configuration's InputType: a password box, a
    /// NumberBox for numeric types, or a plain text box. InputType defaults to "text" when the
    /// configuration is missing or of another subtype.
    /// </summary>
    private UIElement BuildText(FormQuestionData q)
    {
        // Check input type for password masking
        var inputType = (q.Configuration as FormQuestionConfiguration.Text)?.InputType ?? "text";

        // This comparison is case-sensitive, so "Password" gets a plain text box. The password box
        // starts empty and stores each change as a string answer.
        if (inputType == "password")
        {
            var pb = new Wpf.Ui.Controls.PasswordBox();
            pb.PasswordChanged += (_, _) =>
            {
                _viewModel.Answers.SetString(q.Name, pb.Password);
                _onAnswerChanged(q);
            };
            return pb;
        }

        // "number" and "range", in any letter case, both go to the NumberBox editor.
        if (IsNumericInputType(inputType))
            return BuildNumberBox(q);

        var currentValue = _viewModel.Answers.GetString(q.Name);
        // Text is assigned before TextChanged is attached, so loading the stored value does not
        // write it back.
        var box = new TextBox { Text = currentValue };
        box.TextChanged += (_, _) =>
        {
            _viewModel.Answers.SetString(q.Name, box.Text);
            _onAnswerChanged(q);
        };
        return box;
    }

    /// <summary>
    /// Case-insensitive ordinal match against exactly the two names "number" and "range".
    /// </summary>
    private static bool IsNumericInputType(string inputType) =>
        string.Equals(inputType, "number", StringComparison.OrdinalIgnoreCase) ||
        string.Equals(inputType, "range", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Numeric answers are stored as strings. The value is parsed when the editor is built and
    /// formatted back to a string on every change.
    /// </summary>
    private UIElement BuildNumberBox(FormQuestionData q)
    {
        double? initialValue = null;
        var raw = _viewModel.Answers.GetString(q.Name);
        // Invariant culture is tried first because ValueChanged writes values in invariant format.
        // For example, a stored "2.5" is read back as 2.5 on any machine, and the current culture
        // is used only when the invariant parse fails.
        if (double.TryParse(raw, NumberStyles.Any, CultureInfo.InvariantCulture, out var parsed0) ||
            double.TryParse(raw, NumberStyles.Any, CultureInfo.CurrentCulture, out parsed0))
            initialValue = parsed0;

        // With InvalidInputOverwritten, input that cannot be parsed is replaced instead of being
        // kept. A null Value leaves the box empty when no stored number exists.
        var nb = new NumberBox
        {
            Value = initialValue,
            SpinButtonPlacementMode = NumberBoxSpinButtonPlacementMode.Inline,
            ValidationMode = NumberBoxValidationMode.InvalidInputOverwritten,
            MinWidth = 160,
        };
        // A cleared box gives a null NewValue, which is stored as an empty string instead of
        // removing the answer.
        nb.ValueChanged += (_, args) =>
        {
            _viewModel.Answers.SetString(
                q.Name,
                args.NewValue?.ToString(CultureInfo.InvariantCulture) ?? string.Empty);
            _onAnswerChanged(q);
        };
        return nb;
    }

    /// <summary>
    /// Multi-line free text. Return starts a new line, and the box grows from 80 to 160 pixels
    /// before a vertical scrollbar appears.
    /// </summary>
    private UIElement BuildComment(FormQuestionData q)
    {
        // Text comes from the store in the initializer, ahead of the TextChanged subscription, so
        // the first load does not write back.
        var box = new TextBox
        {
            AcceptsReturn = true,
            TextWrapping = TextWrapping.Wrap,
            MinHeight = 80,
            MaxHeight = 160,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            Text = _viewModel.Answers.GetString(q.Name),
        };
        box.TextChanged += (_, _) =>
        {
            _viewModel.Answers.SetString(q.Name, box.Text);
            _onAnswerChanged(q);
        };
        return box;
    }

    private UIElement BuildChoiceList(FormQuestionData q, bool useRadio)
    {
        var panel = new StackPanel();
        // If the configuration is not a Choices list, the caller gets an empty panel with no
        // options.
        if (q.Configuration is not FormQuestionConfiguration.Choices config) return panel;

        foreach (var choice in config.Items)
        {
            if (useRadio)
            {
                // Radios share GroupName = q.Name, so choosing one clears the others in the same
                // question. The choice value goes in Tag so the shared handler can read it from
                // the sender.
                var rb = new RadioButton
                {
                    Content = choice.Text,
                    GroupName = q.Name,
                    IsChecked = _viewModel.Answers.GetString(q.Name) == choice.Value,
                    Tag = choice.Value,
                    Margin = new Thickness(0, 0, 0, 4),
                };
                // Only Checked is handled; a radio that loses its check through the group stores
                // nothing, because its sibling's Checked has already written the new value.
                rb.Checked += (s, _) =>
                {
                    _viewModel.Answers.SetString(q.Name, (string)((RadioButton)s!).Tag!);
                    _onAnswerChanged(q);
                };
                panel.Children.Add(rb);
            }
            else
            {
                // A checkbox starts checked when its value is in the stored array for this
                // question.
                var cb = new CheckBox
                {
                    Content = choice.Text,
                    Tag = choice.Value,
                    IsChecked = _viewModel.Answers.GetArray(q.Name).Contains(choice.Value),
                    Margin = new Thickness(0, 0, 0, 4),
                };
                // Checked and Unchecked both pass the same choice value to ToggleChoice, so the
                // store alone decides whether the value is added or removed.
                cb.Checked += (_, _) =>
                {
                    _viewModel.Answers.ToggleChoice(q.Name, (string)cb.Tag!);
                    _onAnswerChanged(q);
                };
                cb.Unchecked += (_, _) =>
                {
                    _viewModel.Answers.ToggleChoice(q.Name, (string)cb.Tag!);
                    _onAnswerChanged(q);
                };
                panel.Children.Add(cb);
            }
        }

        return panel;
    }

    private UIElement BuildDropdown(FormQuestionData q)
    {
        var combo = new ComboBox { MinWidth = 200 };
        // Index 0 is a placeholder whose Tag is an empty string. Picking it stores "" as the
        // answer, and a stored "" selects it again.
        combo.Items.Add(new ComboBoxItem { Content = "Select…", Tag = string.Empty });

        if (q.Configuration is FormQuestionConfiguration.Choices config)
            foreach (var choice in config.Items)
                combo.Items.Add(new ComboBoxItem { Content = choice.Text, Tag = choice.Value });

        // The first item whose Tag equals the stored string is selected. If nothing matches,
        // SelectedIndex stays at -1 and the combo shows no selection.
        var current = _viewModel.Answers.GetString(q.Name);
        for (int i = 0; i < combo.Items.Count; i++)
        {
            if ((string)((ComboBoxItem)combo.Items[i]).Tag! == current)
            {
                combo.SelectedIndex = i;
                break;
            }
        }

        // This is attached after the initial selection, so restoring the stored value does not
        // fire a write. The pattern check skips a null SelectedItem.
        combo.SelectionChanged += (_, _) =>
        {
            if (combo.SelectedItem is ComboBoxItem selected)
            {
                _viewModel.Answers.SetString(q.Name, (string)selected.Tag!);
                _onAnswerChanged(q);
            }
        };
        return combo;
    }

    /// <summary>
    /// Rating answers are nullable ints. A 1–5 range becomes a star control, and every other range
    /// becomes one radio button per integer from Min to Max.
    /// </summary>
    private UIElement BuildRating(FormQuestionData q)
    {
        var panel = new StackPanel();
        if (q.Configuration is not FormQuestionConfiguration.Rating config) return panel;

        // Only the exact range Min 1 and Max 5 takes the star path below; for example, 0–5 or 1–10
        // falls through to the radio list.
        var currentValue = _viewModel.Answers.GetInt(q.Name);

        // Default 1–5 scale → WPF stars for consistent UX
        if (config.Min == 1 && config.Max == 5)
        {
            // The caption joins only the non-empty descriptions with " · ". For example, Min
            // "Poor" with an empty Max shows just "Poor".
            if (!string.IsNullOrEmpty(config.MinDescription) || !string.IsNullOrEmpty(config.MaxDescription))
            {
                panel.Children.Add(new TextBlock
                {
                    Text = string.Join(" · ", new[] { config.MinDescription, config.MaxDescription }
                        .Where(s => !string.IsNullOrEmpty(s))),
                    FontTypography = FontTypography.Caption,
                    Appearance = TextColor.Secondary,
                    Margin = new Thickness(0, 0, 0, 8),
                    TextWrapping = TextWrapping.Wrap,
                });
            }

            // A missing answer shows as 0 stars, and half stars are turned off so the value lands
            // on whole numbers.
            var stars = new RatingControl
            {
                Value = currentValue ?? 0,
                HalfStarEnabled = false,
                MaxRating = 5,
            };
            stars.ValueChanged += (_, _) =>
            {
                // The star value is rounded to an int. Zero stars is stored as null, so clearing
                // the stars clears the answer; for example, 3.0 is stored as 3.
                var rounded = (int)Math.Round(stars.Value);
                _viewModel.Answers.SetInt(q.Name, rounded == 0 ? null : rounded);
                _onAnswerChanged(q);
            };
            panel.Children.Add(stars);
            return panel;
        }

        // Custom range — radio buttons with descriptions
        for (int i = config.Min; i <= config.Max; i++)
        {
            // The loop counter is copied into a local for use by the description and Tag. An
            // inverted range with Min above Max produces no radios.
            var value = i;
            // Only the Min and Max entries get their description appended. With Min 0, Max 10 and
            // MinDescription "Never", the first radio reads "0 - Never" and the middle ones show
            // just the number.
            var desc = value == config.Min && !string.IsNullOrEmpty(config.MinDescription)
                ? $"{i} - {config.MinDescription}"
                : value == config.Max && !string.IsNullOrEmpty(config.MaxDescription)
                    ? $"{i} - {config.MaxDescription}"
                    : i.ToString();

            var rb = new RadioButton
            {
                Content = desc,
                GroupName = q.Name,
                IsChecked = currentValue == value,
                Tag = value,
                Margin = new Thickness(0, 0, 0, 4),
            };
            // The rating value is read back from the sender's boxed int Tag. If the stored answer
            // already equals that value, null is stored instead of the value.
            rb.Checked += (s, _) =>
            {
                var v = (int)((RadioButton)s!).Tag!;
                _viewModel.Answers.SetInt(q.Name,
                    _viewModel.Answers.GetInt(q.Name) == v ? null : v);
                _onAnswerChanged(q);
            };
            panel.Children.Add(rb);
        }

        return panel;
    }

    /// <summary>
    /// One labelled text box per configured item. Each edit is stored under the pair of question
    /// name and item name, and an empty panel is returned for a mismatched configuration.
    /// </summary>
    private UIElement BuildMultipletext(FormQuestionData q)
    {
        var panel = new StackPanel();
        if (q.Configuration is not FormQuestionConfiguration.Multipletext config) return panel;

        foreach (var item in config.Items)
        {
            var row = new StackPanel { Margin = new Thickness(0, 0, 0, 8) };

            var labelPanel = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 4) };
            labelPanel.Children.Add(new TextBlock
            {
                Text = item.Title,
                FontTypography = FontTypography.Caption,
                Appearance = TextColor.Secondary,
            });
            if (item.IsRequired)
            {
                labelPanel.Children.Add(new TextBlock
                {
                    Text = " *",
                    Foreground = ResourceBrush.Get("MlErrorBrush", Brushes.Red),
                });
            }

            row.Children.Add(labelPanel);

            // itemName is captured per iteration, so each box's handler writes to its own item
            // slot.
            var itemName = item.Name;
            var box = new TextBox { Text = _viewModel.Answers.GetMultipletextItem(q.Name, itemName) };
            box.TextChanged += (_, _) =>
            {
                _viewModel.Answers.SetMultipletextItem(q.Name, itemName, box.Text);
                _onAnswerChanged(q);
            };
            row.Children.Add(box);
            panel.Children.Add(row);
        }

        return panel;
    }

    /// <summary>
    /// A horizontal slider with a row of min, current and max labels beneath it. The stored double
    /// defaults to config.Min when there is no answer.
    /// </summary>
    private UIElement BuildSlider(FormQuestionData q)
    {
        if (q.Configuration is not FormQuestionConfiguration.Slider config)
            return new Grid();

        // The restored value is not snapped to Step; snapping only happens in ValueChanged.
        var current = _viewModel.Answers.GetDouble(q.Name) ?? config.Min;

        var valLabel = new TextBlock
        {
            Text = current.ToString("0.##"),
            FontTypography = FontTypography.BodyStrong,
            HorizontalAlignment = HorizontalAlignment.Center,
        };

        // SmallChange makes arrow keys move by Step. Dragging can still produce values in between,
        // which the handler below rounds.
        var slider = new Slider
        {
            Minimum = config.Min,
            Maximum = config.Max,
            SmallChange = config.Step,
            Value = current,
        };
        // Assigning Value in the initializer happens before this handler is attached, so building
        // the control does not store config.Min as an answer.
        slider.ValueChanged += (_, e) =>
        {
            // Snaps to multiples of Step counted from zero, not from Min. With Step 0.5, a raw
            // value of 2.3 gives 4.6, which rounds to 5 and is stored as 2.5. With Min 1 and Step
            // 2, a raw 2.9 snaps to 2.
            var snapped = Math.Round(e.NewValue / config.Step) * config.Step;
            _viewModel.Answers.SetDouble(q.Name, snapped);
            valLabel.Text = snapped.ToString("0.##");
            _onAnswerChanged(q);
        };

        // Three equal star columns: Min on the left, the live value in the centre, and Max aligned
        // right.
        var labelGrid = new Grid();
        labelGrid.ColumnDefinitions.Add(new ColumnDefinition());
        labelGrid.ColumnDefinitions.Add(new ColumnDefinition());
        labelGrid.ColumnDefinitions.Add(new ColumnDefinition());

        var minLabel = new TextBlock
        {
            Text = config.Min.ToString("0.##"),
            FontTypography = FontTypography.Caption,
            Appearance = TextColor.Secondary,
        };
        var maxLabel = new TextBlock
        {
            Text = config.Max.ToString("0.##"),
            FontTypography = FontTypography.Caption,
            Appearance = TextColor.Secondary,
            HorizontalAlignment = HorizontalAlignment.Right,
        };

        Grid.SetColumn(minLabel, 0);
        Grid.SetColumn(valLabel, 1);
        Grid.SetColumn(maxLabel, 2);
        labelGrid.Children.Add(minLabel);
        labelGrid.Children.Add(valLabel);
        labelGrid.Children.Add(maxLabel);

        var panel = new StackPanel();
        panel.Children.Add(slider);
        panel.Children.Add(labelGrid);
        return panel;
    }

    /// <summary>
    /// A radio-button grid with one row per matrix row and one column per matrix column. Each row
    /// stores the column text it selects.
    /// </summary>
    private UIElement BuildMatrix(FormQuestionData q)
    {
        if (q.Configuration is not FormQuestionConfiguration.Matrix config)
            return new Grid();

        // Layout: column 0 holds the row labels and takes the remaining width, and row 0 holds the
        // headers. For example, 2 rows and 3 columns give a 3×4 grid.
        var grid = new Grid();

        // Column headers
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        // Each answer column is sized to its content with a 60-pixel minimum so the radios line up
        // under the headers.
        foreach (var _ in config.Columns)
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto, MinWidth = 60 });

        // Header row. The header for column c goes into grid column c + 1, because column 0 is
        // reserved for row labels.
        grid.RowDefinitions.Add(new RowDefinition());
        for (int c = 0; c < config.Columns.Count; c++)
        {
            var hdr = new TextBlock
            {
                Text = config.Columns[c],
                FontTypography = FontTypography.Caption,
                HorizontalAlignment = HorizontalAlignment.Center,
                Margin = new Thickness(4),
            };
            Grid.SetColumn(hdr, c + 1);
            grid.Children.Add(hdr);
        }

        // Data rows start at grid row 1; rowIndex is r + 1 so row 0 stays free for the headers.
        for (int r = 0; r < config.Rows.Count; r++)
        {
            var row = config.Rows[r];
            // Each data row gets its own RowDefinition before any of its cells are placed into it.
            var rowIndex = r + 1;
            grid.RowDefinitions.Add(new RowDefinition());

            var rowLabel = new TextBlock
            {
                Text = row.Text,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 4, 8, 4),
            };
            Grid.SetRow(rowLabel, rowIndex);
            Grid.SetColumn(rowLabel, 0);
            grid.Children.Add(rowLabel);

            for (int c = 0; c < config.Columns.Count; c++)
            {
                var column = config.Columns[c];
                var rowValue = row.Value;
                // GroupName combines the question name and row value, so each row is its own
                // exclusive group. Picking a cell clears only the other cells in that row.
                var rb = new RadioButton
                {
                    GroupName = $"{q.Name}_{rowValue}",
                    HorizontalAlignment = HorizontalAlignment.Center,
                    IsChecked = _viewModel.Answers.GetMatrixRow(q.Name, rowValue) == column,
                    Tag = (rowValue, column),
                };
                rb.Checked += (s, _) =>
                {
                    // The Tag is unboxed as a (row value, column) tuple, so the handler does not
                    // depend on loop variables.
                    var (rv, col) = ((string, string))((RadioButton)s!).Tag!;
                    _viewModel.Answers.SetMatrixRow(q.Name, rv, col);
                    _onAnswerChanged(q);
                };
                Grid.SetRow(rb, rowIndex);
                Grid.SetColumn(rb, c + 1);
                grid.Children.Add(rb);
            }
        }

        return grid;
    }

    /// <summary>
    /// Uses the same Matrix configuration as the radio matrix but shows a vertical list. Each row
    /// lists one labelled dropdown per column, all filled from the shared ChoiceItems.
    /// </summary>
    private UIElement BuildMatrixDropdown(FormQuestionData q)
    {
        if (q.Configuration is not FormQuestionConfiguration.Matrix config)
            return new Grid();

        var panel = new StackPanel();

        foreach (var row in config.Rows)
        {
            var rowPanel = new StackPanel { Margin = new Thickness(0, 0, 0, 8) };
            rowPanel.Children.Add(new TextBlock
            {
                Text = row.Text,
                FontTypography = FontTypography.BodyStrong,
                Margin = new Thickness(0, 0, 0, 4),
            });

            foreach (var column in config.Columns)
            {
                var cellPanel = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 4) };
                cellPanel.Children.Add(new TextBlock
                {
                    Text = column,
                    Width = 120,
                    FontTypography = FontTypography.Caption,
                    Appearance = TextColor.Secondary,
                    VerticalAlignment = VerticalAlignment.Center,
                });

                // Each cell starts with a "—" placeholder whose Tag is an empty string; selecting
                // it stores "" for that cell.
                var combo = new ComboBox { MinWidth = 120 };
                combo.Items.Add(new ComboBoxItem { Content = "—", Tag = string.Empty });
                foreach (var choice in config.ChoiceItems)
                    combo.Items.Add(new ComboBoxItem { Content = choice.Text, Tag = choice.Value });

                // A cell is addressed by question name, row value and column text. The first item
                // whose Tag matches the stored string is selected before the handler is attached.
                var current = _viewModel.Answers.GetMatrixDropdownCell(q.Name, row.Value, column);
                for (int i = 0; i < combo.Items.Count; i++)
                {
                    if ((string)((ComboBoxItem)combo.Items[i]).Tag! == current)
                    { combo.SelectedIndex = i; break; }
                }

                // Capture local vars to avoid closure issues in the loop
                var rv = row.Value; var cv = column;
                // Writes only when a ComboBoxItem is selected, using the row and column copies
                // captured for this cell.
                combo.SelectionChanged += (_, _) =>
                {
                    if (combo.SelectedItem is ComboBoxItem sel)
                    {
                        _viewModel.Answers.SetMatrixDropdownCell(q.Name, rv, cv, (string)sel.Tag!);
                        _onAnswerChanged(q);
                    }
                };
                cellPanel.Children.Add(combo);
                rowPanel.Children.Add(cellPanel);
            }

            panel.Children.Add(rowPanel);
        }

        return panel;
    }

    /// <summary>
    /// Rows are editable and their count can change. Rebuild redraws every row card plus the add
    /// button from the stored rows, so the UI always mirrors the store after a structural change.
    /// </summary>
    private UIElement BuildMatrixDynamic(FormQuestionData q)
    {
        if (q.Configuration is not FormQuestionConfiguration.Matrixdynamic md)
            return new Grid();

        var panel = new StackPanel();

        // Clears the panel and builds it again from GetMatrixDynamicRows. Each card's index is
        // fixed when the card is built, so any add or delete must call Rebuild, or the captured
        // indices would point at the wrong rows.
        void Rebuild()
        {
            panel.Children.Clear();
            var rows = _viewModel.Answers.GetMatrixDynamicRows(q.Name);

            for (int ri = 0; ri < rows.Count; ri++)
            {
                // rowIndex is a per-iteration copy; it is both the 1-based "Row n" caption and the
                // 0-based index used by delete and cell edits.
                var rowIndex = ri;

                var card = new Border
                {
                    BorderBrush = ResourceBrush.Get("CardStrokeColorDefaultBrush", Brushes.Gray),
                    BorderThickness = new Thickness(1),
                    CornerRadius = new CornerRadius(4),
                    Padding = new Thickness(8),
                    Margin = new Thickness(0, 0, 0, 8),
                };

                var inner = new StackPanel();

                // Row header with delete button
                var header = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 6) };
                header.Children.Add(new TextBlock
                {
                    Text = $"Row {rowIndex + 1}",
                    FontTypography = FontTypography.Caption,
                    Appearance = TextColor.Secondary,
                    VerticalAlignment = VerticalAlignment.Center,
                });
                var deleteBtn = new Wpf.Ui.Controls.Button
                {
                    Content = "✕",
                    Appearance = ControlAppearance.Transparent,
                    Margin = new Thickness(8, 0, 0, 0),
                    Padding = new Thickness(4, 0, 4, 0),
                };
                // Removes the row from the store, then redraws so the remaining rows get
                // renumbered, then reports the change.
                deleteBtn.Click += (_, _) =>
                {
                    _viewModel.Answers.RemoveMatrixDynamicRow(q.Name, rowIndex);
                    Rebuild();
                    _onAnswerChanged(q);
                };
                header.Children.Add(deleteBtn);
                inner.Children.Add(header);

                // One text box per configured column, filled from and written to the cell at
                // (rowIndex, col).
                foreach (var col in md.Columns)
                {
                    var box = new TextBox
                    {
                        Text = _viewModel.Answers.GetMatrixDynamicCell(q.Name, rowIndex, col),
                        Margin = new Thickness(0, 0, 0, 4),
                    };
                    box.TextChanged += (_, _) =>
                        _viewModel.Answers.SetMatrixDynamicCell(q.Name, rowIndex, col, box.Text);
                    inner.Children.Add(box);
                }

                card.Child = inner;
                panel.Children.Add(card);
            }

            // Add row button
            var addBtn = new Wpf.Ui.Controls.Button
            {
                Content = "+ Add Row",
                Appearance = ControlAppearance.Secondary,
                HorizontalAlignment = HorizontalAlignment.Left,
            };
            // Adds an empty row to the store and redraws; the new card appears above the add
            // button because Rebuild places the button last.
            addBtn.Click += (_, _) =>
            {
                _viewModel.Answers.AddMatrixDynamicRow(q.Name);
                Rebuild();
            };
            panel.Children.Add(addBtn);
        }

        // Initial draw; every later draw comes from the delete and add handlers.
        Rebuild();
        return panel;
    }

    /// <summary>
    /// An ordering question. The whole current order is stored as an array of choice values and
    /// changed by swapping neighbours with up and down buttons.
    /// </summary>
    private UIElement BuildRanking(FormQuestionData q)
    {
        if (q.Configuration is not FormQuestionConfiguration.Choices config)
            return new Grid();

        // Load stored order from answers
        var stored = _viewModel.Answers.GetArray(q.Name);
        // A stored order wins over the configured order. A stored value with no matching choice is
        // kept as a new choice built from the value alone, so unknown entries are not lost.
        var ordered = stored.Count > 0
            ? stored.Select(v => config.Items.FirstOrDefault(x => x.Value == v) ?? new FormChoiceData(v, v)).ToList()
            : config.Items.ToList();

        var panel = new StackPanel();

        // Writes the full current order of values into the store, replacing the previous array.
        void SaveOrder() =>
            _viewModel.Answers.SetArray(q.Name, ordered.Select(x => x.Value).ToList());

        // Redraws every row from the shared ordered list, so numbering and button enablement
        // always reflect the latest swaps.
        void Rebuild()
        {
            panel.Children.Clear();
            for (int i = 0; i < ordered.Count; i++)
            {
                // idx is captured per row; the handlers use it to swap that row with its
                // neighbour.
                var idx = i;
                var item = ordered[idx];

                var row = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 4) };
                row.Children.Add(new TextBlock
                {
                    Text = $"{idx + 1}.",
                    Width = 24,
                    FontTypography = FontTypography.Caption,
                    Appearance = TextColor.Secondary,
                    VerticalAlignment = VerticalAlignment.Center,
                });
                row.Children.Add(new TextBlock
                {
                    Text = item.Text,
                    VerticalAlignment = VerticalAlignment.Center,
                    Margin = new Thickness(0, 0, 8, 0),
                });

                // The first row's up button and the last row's down button are disabled. The
                // handlers also check the bounds before swapping.
                var upBtn = new Wpf.Ui.Controls.Button
                {
                    Content = "↑",
                    Appearance = ControlAppearance.Transparent,
                    Padding = new Thickness(4, 0, 4, 0),
                    Margin = new Thickness(0, 0, 4, 0),
                    IsEnabled = idx > 0,
                };
                // Swaps with the previous item, saves and redraws. For example, in [A, B, C],
                // pressing up on B gives [B, A, C].
                upBtn.Click += (_, _) =>
                {
                    if (idx <= 0) return;
                    (ordered[idx], ordered[idx - 1]) = (ordered[idx - 1], ordered[idx]);
                    SaveOrder();
                    Rebuild();
                };

                var downBtn = new Wpf.Ui.Controls.Button
                {
                    Content = "↓",
                    Appearance = ControlAppearance.Transparent,
                    Padding = new Thickness(4, 0, 4, 0),
                    IsEnabled = idx < ordered.Count - 1,
                };
                // Mirror of the up handler: swaps with the next item, unless this row is already
                // last.
                downBtn.Click += (_, _) =>
                {
                    if (idx >= ordered.Count - 1) return;
                    (ordered[idx], ordered[idx + 1]) = (ordered[idx + 1], ordered[idx]);
                    SaveOrder();
                    Rebuild();
                };

                row.Children.Add(upBtn);
                row.Children.Add(downBtn);
                panel.Children.Add(row);
            }
        }

        // Saving before the first draw writes the starting order to the store, so an untouched
        // ranking still has a full answer.
        SaveOrder();
        Rebuild();
        return panel;
    }

    /// <summary>
    /// A signature drawn in an ink canvas is stored as PNG bytes after each stroke and cleared back
    /// to null by the Clear button.
    /// </summary>
    private UIElement BuildSignaturepad(FormQuestionData q)
    {
        // Resolve responsive brushes and bridge to Color
        var canvasBackground = ResourceBrush.Get("MlSignaturePadBrush", Brushes.White);
        // The ink colour needs a Color, not a Brush; a resource that is not a SolidColorBrush
        // falls back to black.
        var inkColor = (ResourceBrush.Get("MlSignatureInkBrush", Brushes.Black) as SolidColorBrush)?.Color
               ?? Colors.Black;

        var border = new Border
        {
            BorderBrush = ResourceBrush.Get("CardStrokeColorDefaultBrush", Brushes.Gray),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(4),
            Height = 150,
            Background = canvasBackground,
        };

        var ink = new InkCanvas
        {
            Background = canvasBackground,
            DefaultDrawingAttributes = new DrawingAttributes
            {
                Color = inkColor,
                Width = 2,
                Height = 2,
            },
        };
        border.Child = ink;

        ink.StrokeCollected += (_, _) =>
        {
            // The whole canvas is rendered at its current on-screen size and 96 DPI, so the PNG's
            // pixel size follows the laid-out canvas.
            var bitmap = new RenderTargetBitmap((int)ink.ActualWidth, (int)ink.ActualHeight,
                96, 96, PixelFormats.Pbgra32);
            bitmap.Render(ink);

            // Encodes a single frame to PNG in memory; ToArray hands the store a separate byte
            // array that is not tied to the stream.
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            using var ms = new MemoryStream();
            encoder.Save(ms);
            _viewModel.Answers.SetSignature(q.Name, ms.ToArray());
        };

        var clearBtn = new Wpf.Ui.Controls.Button
        {
            Content = "Clear",
            Appearance = ControlAppearance.Secondary,
            HorizontalAlignment = HorizontalAlignment.Right,
            Margin = new Thickness(0, 4, 0, 0),
        };
        // Removes every stroke and stores null, so an emptied pad counts as no signature instead
        // of a blank image.
        clearBtn.Click += (_, _) =>
        {
            ink.Strokes.Clear();
            _viewModel.Answers.SetSignature(q.Name, null);
        };

        var panel = new StackPanel();
        panel.Children.Add(border);
        panel.Children.Add(clearBtn);
        return panel;
    }

    /// <summary>
    /// Shows HTML content as plain wrapped text; an Html question has no title row, so this is all
    /// that appears.
    /// </summary>
    private UIElement BuildHtml(FormQuestionData q)
    {
        if (q.Configuration is not FormQuestionConfiguration.Html html)
            return new Grid();

        // Strip HTML tags for WPF plain-text display
        var text = GeneratedTextRegex.HtmlTags().Replace(html.Content, string.Empty);

        // Markup is removed by replacing every match of the GeneratedTextRegex.HtmlTags pattern
        // with an empty string.
        return new TextBlock
        {
            Text = text,
            TextWrapping = TextWrapping.Wrap,
            Appearance = TextColor.Secondary,
        };
    }

    /// <summary>
    /// Shows the configured image, at most 300 pixels tall and scaled uniformly. A missing
    /// configuration or empty Url yields an empty Grid.
    /// </summary>
    private UIElement BuildImage(FormQuestionData q)
    {
        if (q.Configuration is not FormQuestionConfiguration.Image image || string.IsNullOrEmpty(image.Url))
            return new Grid();

        var img = new Wpf.Ui.Controls.Image
        {
            Stretch = Stretch.Uniform,
            MaxHeight = 300,
        };
        // The catch covers only errors thrown while building the Uri and BitmapImage, such as a
        // malformed or relative URL string, and replaces the image with a caption.
        try
        {
            img.Source = new BitmapImage(new Uri(image.Url));
        }
        catch
        {
            return new TextBlock { Text = "Image could not be loaded.", Appearance = TextColor.Secondary };
        }

        return img;
    }

    /// <summary>
    /// A button that opens the system file dialog, owned by the window that contains the button,
    /// next to a label for the chosen file.
    /// </summary>
    private UIElement BuildFile(FormQuestionData q)
    {
        var panel = new StackPanel { Orientation = Orientation.Horizontal };

        var label = new TextBlock
        {
            Text = "No file selected",
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 8, 0),
        };

        var btn = new Wpf.Ui.Controls.Button
        {
            Content = "Choose File",
            Appearance = ControlAppearance.Secondary,
        };
        // The label changes only when the dialog returns true; cancelling keeps the previous text.
        btn.Click += (_, _) =>
        {
            var dialog = new Microsoft.Win32.OpenFileDialog();
            if (dialog.ShowDialog(Window.GetWindow(btn)) == true)
            {
                // Only the file name is shown, without its directory.
                label.Text = System.IO.Path.GetFileName(dialog.FileName);
            }
        };

        panel.Children.Add(btn);
        panel.Children.Add(label);
        return panel;
    }

    /// <summary>
    /// Fallback for types that Build's switch does not list: shows the type name in a caption so
    /// the rest of the form still renders.
    /// </summary>
    private UIElement BuildUnknown(FormQuestionData q)
    {
        return new TextBlock
        {
            Text = $"Question type '{q.Type}' is not yet supported.",
            FontTypography = FontTypography.Caption,
            Appearance = TextColor.Secondary,
        };
    }
}
