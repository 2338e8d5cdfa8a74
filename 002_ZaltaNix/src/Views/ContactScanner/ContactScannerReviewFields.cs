/*
 * Builds the editable field list for the contact review inside a host StackPanel. For each key in
 * the detector's AllKeys it adds a label and a TextBox and records the box by key, so callers can
 * read it or write into it. Where the photo value and the data-partner value differ, two radio
 * buttons choose which value goes into the box. A field filled only from partners gets a clickable
 * caption that switches between that value and empty, tracked in a set of cleared keys. Other
 * fields show the value passed in, with a warning mark when OCR confidence is low. Build resets
 * all state, so it can be run again.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using ZaltaNix.Helpers;
using ZaltaNix.Models.Responses;
using Wpf.Ui.Controls;
using FontTypography = Wpf.Ui.Controls.FontTypography;
using TextBlock = Wpf.Ui.Controls.TextBlock;
using TextBox = Wpf.Ui.Controls.TextBox;

namespace ZaltaNix.Views.ContactScanner;

public sealed class ContactScannerReviewFields
{
    private readonly ScannedContactResponse? _dto;
    private readonly StackPanel _host;
    /// <summary>
    /// Filled by AddFieldBlock with one box per key and cleared by Build.
    /// </summary>
    private readonly Dictionary<ContactScannerFieldKey, TextBox> _boxes = new();
    /// <summary>
    /// Holds the keys whose partner-filled value the user has blanked through the caption. Only the
    /// caption's click handler adds or removes keys.
    /// </summary>
    private readonly HashSet<ContactScannerFieldKey> _clearedPartnerFields = new();

    public ContactScannerReviewFields(StackPanel host, ScannedContactResponse? dto)
    {
        _host = host;
        _dto = dto;
    }

    /// <summary>
    /// Exposes the live boxes, so the dialog can write candidate values straight into them.
    /// </summary>
    public IReadOnlyDictionary<ContactScannerFieldKey, TextBox> Boxes => _boxes;

    public void Build(IReadOnlyDictionary<ContactScannerFieldKey, string?> currentValues)
    {
        _host.Children.Clear();
        _boxes.Clear();
        _clearedPartnerFields.Clear();

        var divergences = ContactScannerFieldDivergenceDetector.Detect(_dto);

        foreach (var key in ContactScannerFieldDivergenceDetector.AllKeys)
        {
            // A key missing from currentValues, or mapped to null, gets an empty string.
            currentValues.TryGetValue(key, out var value);
            AddFieldBlock(key, value ?? string.Empty, divergences);
        }
    }

    /// <summary>
    /// Returns the raw, untrimmed box text, or an empty string when the key has no box.
    /// </summary>
    public string GetValue(ContactScannerFieldKey key)
        => _boxes.TryGetValue(key, out var b) ? b.Text : string.Empty;

    public bool IsPartnerFieldCleared(ContactScannerFieldKey key)
        => _clearedPartnerFields.Contains(key);

    /// <summary>
    /// Picks one of three layouts in order: a divergence picker, then a partner-filled caption,
    /// then a plain box with the passed-in value.
    /// </summary>
    private void AddFieldBlock(
        ContactScannerFieldKey key,
        string currentValue,
        IReadOnlyDictionary<ContactScannerFieldKey, ContactScannerFieldDivergence> divergences)
    {
        var labelRow = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 4) };
        labelRow.Children.Add(new TextBlock
        {
            Text = ContactScannerFieldDivergenceDetector.DisplayLabel(key),
            FontTypography = Wpf.Ui.Controls.FontTypography.Caption,
            VerticalAlignment = VerticalAlignment.Center,
        });

        // The address box accepts line breaks and is fixed at 72 high. The other boxes use NaN, so
        // they size to their content.
        var isAddress = key == ContactScannerFieldKey.Address;
        var box = new TextBox
        {
            Margin = new Thickness(0, 0, 0, 4),
            AcceptsReturn = isAddress,
            Height = isAddress ? 72 : double.NaN,
        };

        // In this layout the starting text comes from the default source, and currentValue is
        // ignored. The box is placed inside the picker panel, not directly in the host.
        if (divergences.TryGetValue(key, out var div))
        {
            var defaultSource = ContactScannerFieldDivergenceDetector.DefaultSource(_dto, key);
            box.Text = defaultSource == ContactScannerFieldSource.Apollo ? div.ApolloValue : div.OcrValue;

            _host.Children.Add(labelRow);
            _host.Children.Add(BuildDivergencePicker(div, box, defaultSource));

            var evidence = ContactScannerFieldDivergenceDetector.EvidenceCaption(_dto, key);
            if (key == ContactScannerFieldKey.Name)
            {
                // For the Name field, the name-split caption is added on a new line after any
                // evidence caption.
                var split = ContactScannerFieldDivergenceDetector.NameSplitEvidenceCaption(_dto);
                if (!string.IsNullOrWhiteSpace(split))
                    evidence = string.IsNullOrWhiteSpace(evidence) ? split : $"{evidence}\n{split}";
            }

            if (!string.IsNullOrWhiteSpace(evidence))
            {
                _host.Children.Add(new TextBlock
                {
                    Text = evidence,
                    FontTypography = Wpf.Ui.Controls.FontTypography.Caption,
                    Appearance = TextColor.Secondary,
                    TextWrapping = TextWrapping.Wrap,
                    Margin = new Thickness(0, 0, 0, 10),
                });
            }
            else
            {
                // When there is no caption, the bottom spacing moves onto the box.
                box.Margin = new Thickness(0, 0, 0, 10);
            }
        }
        else
        {
            // Checked only when the field has no divergence. A non-null partner value replaces
            // currentValue.
            var partnerFill = ContactScannerFieldDivergenceDetector.FilledFromPartnerValue(_dto, key, divergences);
            if (partnerFill is not null)
            {
                box.Text = partnerFill;
                _host.Children.Add(labelRow);
                _host.Children.Add(box);
                _host.Children.Add(BuildFilledFromPartnerCaption(key, partnerFill, box));
            }
            else
            {
                box.Text = currentValue;
                // The warning mark appears only when OCR confidence is low and the shown value is
                // non-blank.
                if (ContactScannerFieldDivergenceDetector.IsLowOcrConfidence(_dto, key)
                    && !string.IsNullOrWhiteSpace(currentValue))
                {
                    labelRow.Children.Add(new TextBlock
                    {
                        Text = " ⚠",
                        FontTypography = Wpf.Ui.Controls.FontTypography.Caption,
                        Foreground = ResourceBrush.Get("SystemFillColorCautionBrush", System.Windows.Media.Brushes.Orange),
                        ToolTip = "Low OCR confidence — please verify",
                        VerticalAlignment = VerticalAlignment.Center,
                    });
                }

                _host.Children.Add(labelRow);
                box.Margin = new Thickness(0, 0, 0, 10);
                _host.Children.Add(box);
            }
        }

        // Runs for every layout, so each key from AllKeys ends up with a box.
        _boxes[key] = box;
    }

    private static UIElement BuildDivergencePicker(
        ContactScannerFieldDivergence div,
        TextBox box,
        ContactScannerFieldSource defaultSource)
    {
        var panel = new StackPanel { Margin = new Thickness(0, 0, 0, 4) };
        // Each field gets its own group name, so picking in one field does not uncheck the radios
        // of another.
        var groupName = $"div_{div.Key}";

        var ocrRadio = new RadioButton
        {
            GroupName = groupName,
            Content = "From photo: " + Truncate(div.OcrValue, 80),
            IsChecked = defaultSource == ContactScannerFieldSource.Ocr,
            Margin = new Thickness(0, 0, 0, 2),
            FontSize = 12,
        };
        var apolloRadio = new RadioButton
        {
            GroupName = groupName,
            Content = "From data partners: " + Truncate(div.ApolloValue, 80),
            IsChecked = defaultSource == ContactScannerFieldSource.Apollo,
            Margin = new Thickness(0, 0, 0, 4),
            FontSize = 12,
        };

        // The handlers are attached after the initial IsChecked values are set, so building the
        // picker raises no event. The starting text is set in AddFieldBlock.
        ocrRadio.Checked += (_, _) => { if (ocrRadio.IsChecked == true) box.Text = div.OcrValue; };
        apolloRadio.Checked += (_, _) => { if (apolloRadio.IsChecked == true) box.Text = div.ApolloValue; };

        panel.Children.Add(ocrRadio);
        panel.Children.Add(apolloRadio);
        panel.Children.Add(box);
        return panel;
    }

    private UIElement BuildFilledFromPartnerCaption(
        ContactScannerFieldKey key,
        string partnerValue,
        TextBox box)
    {
        var caption = new Wpf.Ui.Controls.HyperlinkButton
        {
            Content = "Filled from data partners — tap to clear",
            HorizontalAlignment = HorizontalAlignment.Left,
            Padding = new Thickness(0),
            Margin = new Thickness(0, 0, 0, 10),
        };

        // Each click flips the field's state. Restoring writes back the original partner value and
        // drops any edits made in between.
        caption.Click += (_, _) =>
        {
            if (_clearedPartnerFields.Contains(key))
            {
                box.Text = partnerValue;
                _clearedPartnerFields.Remove(key);
                caption.Content = "Filled from data partners — tap to clear";
            }
            else
            {
                box.Text = string.Empty;
                _clearedPartnerFields.Add(key);
                caption.Content = "Not set — tap to restore data partner value";
            }
        };

        return caption;
    }

    /// <summary>
    /// With max 80, a 100-character value becomes its first 79 characters plus "…", 80 characters
    /// in all.
    /// </summary>
    private static string Truncate(string value, int max)
        => value.Length <= max ? value : value[..(max - 1)] + "…";
}
