/*
 * Reads a PDF with PdfSharp to tell whether its catalog has an /AcroForm entry and, if it does, to
 * list its leaf fields with name, label, kind, current value, read-only flag, page and rectangle.
 * Both public methods run the synchronous work through Task.Run, and each call opens the file on
 * its own. Listing fields first maps widget annotation object IDs to page indexes. It then walks
 * the field tree depth-first, converts each leaf and attaches its page and bounds. A field that
 * throws while being converted is dropped, and the rest of the list is still built.
 */
using PdfSharp.Pdf;
using PdfSharp.Pdf.AcroForms;
using PdfSharp.Pdf.Advanced;
using PdfSharp.Pdf.IO;
using PdfTool.Domain.Forms;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;


namespace PdfTool.PdfEngine.Forms;

public sealed class AcroFormDetector : IFormDetector
{
    /// <summary>
    /// The token only prevents the work from starting; once Task.Run has begun, DetectFormKind
    /// never checks it.
    /// </summary>
    public Task<FormKind> DetectFormKindAsync(string sourcePath, CancellationToken ct)
        => Task.Run(() => DetectFormKind(sourcePath), ct);

    public Task<IReadOnlyList<DetectedFormField>> DetectFieldsAsync(string sourcePath, CancellationToken ct)
        => Task.Run(() => DetectFields(sourcePath), ct);

    private static FormKind DetectFormKind(string sourcePath)
    {
        using var document = PdfReader.Open(sourcePath, PdfDocumentOpenMode.Modify);
        // Only the key's presence is tested, so an /AcroForm dictionary that holds no fields still
        // gives FormKind.AcroForm.
        return HasAcroForm(document) ? FormKind.AcroForm : FormKind.None;
    }

    private static IReadOnlyList<DetectedFormField> DetectFields(string sourcePath)
    {
        using var document = PdfReader.Open(sourcePath, PdfDocumentOpenMode.Modify);
        if (!HasAcroForm(document))
        {
            // An empty array is returned instead of null, so callers can enumerate the result
            // without a check.
            return Array.Empty<DetectedFormField>();
        }

        // The map is built once so that each FindPage lookup is a dictionary hit rather than a
        // scan of every page's annotations.
        var widgetPages = MapWidgetsToPages(document);
        var fields = new List<DetectedFormField>();
        foreach (var field in EnumerateTerminalFields(document.AcroForm.Fields))
        {
            // An exception from one field drops only that field, so the result can be shorter than
            // the number of leaves.
            try
            {
                var detected = ToDetectedField(field);
                if (detected is null)
                {
                    continue;
                }
                // ToDetectedField supplies name, label, kind, value and read-only; this copy adds
                // page and bounds, which need the document and the widget map.
                fields.Add(detected with
                {
                    PageIndex = FindPage(field, document, widgetPages),
                    Bounds = GetBounds(field),
                });
            }
            catch
            {
                // Best-effort enumeration only.
            }
        }
        return fields;
    }

    private static bool HasAcroForm(PdfSharp.Pdf.PdfDocument document)
        => document.Internals.Catalog.Elements.ContainsKey("/AcroForm");

    /// <summary>
    /// Depth-first in document order: for A with kids A1 and A2, followed by B, this yields A1, A2,
    /// B; parent nodes are never yielded.
    /// </summary>
    private static IEnumerable<PdfAcroField> EnumerateTerminalFields(PdfAcroField.PdfAcroFieldCollection fields)
    {
        for (var i = 0; i < fields.Count; i++)
        {
            var field = fields[i];
            if (field.HasKids)
            {
                foreach (var child in EnumerateTerminalFields(field.Fields))
                {
                    yield return child;
                }
                continue;
            }
            yield return field;
        }
    }

    /// <summary>
    /// Returns null for unnamed fields, push buttons and signatures, and DetectFields skips those.
    /// The label falls back to the name when /TU is missing or empty, so a field "zip" with no
    /// tooltip gets the label "zip".
    /// </summary>
    private static DetectedFormField? ToDetectedField(PdfAcroField field)
    {
        var name = field.Name;
        if (string.IsNullOrEmpty(name))
        {
            return null;
        }
        var label = field.Elements.TryGetString(PdfAcroField.Keys.TU, out var tooltip) && tooltip.Length > 0
            ? tooltip
            : name;

        // Check boxes report "true" or "false", radio groups report their SelectedIndex as text,
        // and every other unmatched type becomes Unsupported with its raw /V.
        return field switch
        {
            PdfTextField text => new DetectedFormField(name, label, FormFieldKind.Text, text.Text, text.ReadOnly),
            PdfCheckBoxField check => new DetectedFormField(name, label, FormFieldKind.CheckBox, check.Checked ? "true" : "false", check.ReadOnly),
            PdfRadioButtonField radio => new DetectedFormField(name, label, FormFieldKind.RadioGroup, radio.SelectedIndex.ToString(), radio.ReadOnly),
            PdfComboBoxField combo => new DetectedFormField(name, label, FormFieldKind.ComboBox, GetRawValue(combo), combo.ReadOnly),
            PdfListBoxField list => new DetectedFormField(name, label, FormFieldKind.ListBox, GetRawValue(list), list.ReadOnly),
            PdfPushButtonField or PdfSignatureField => null,
            _ => new DetectedFormField(name, label, FormFieldKind.Unsupported, GetRawValue(field), field.ReadOnly),
        };
    }

    /// <summary>
    /// Null when /V is absent or TryGetString cannot read it as a string.
    /// </summary>
    private static string? GetRawValue(PdfAcroField field)
        => field.Elements.TryGetString(PdfAcroField.Keys.V, out var value) ? value : null;

    /// <summary>
    /// Maps each indirect entry of every page's /Annots array to that page's zero-based index;
    /// inline annotation dictionaries are not references, so they are skipped. TryAdd keeps the
    /// first page when an annotation is listed on more than one page.
    /// </summary>
    private static Dictionary<PdfObjectID, int> MapWidgetsToPages(PdfSharp.Pdf.PdfDocument document)
    {
        var result = new Dictionary<PdfObjectID, int>();
        for (var p = 0; p < document.PageCount; p++)
        {
            var annots = document.Pages[p].Elements.GetArray("/Annots");
            if (annots is null)
            {
                continue;
            }
            foreach (var item in annots.Elements)
            {
                if (item is PdfReference reference)
                {
                    result.TryAdd(reference.ObjectID, p);
                }
            }
        }
        return result;
    }

    /// <summary>
    /// A field merged with its widget appears under its own object ID in /Annots, so the map is
    /// tried first. Otherwise the page named by /P is matched against page references in a linear
    /// scan; null when neither matches.
    /// </summary>
    private static int? FindPage(PdfAcroField field, PdfSharp.Pdf.PdfDocument document, Dictionary<PdfObjectID, int> widgetPages)
    {
        var reference = field.Reference;
        if (reference is not null && widgetPages.TryGetValue(reference.ObjectID, out var mapped))
        {
            return mapped;
        }
        var pageRef = field.Elements.GetReference("/P");
        if (pageRef is not null)
        {
            for (var i = 0; i < document.PageCount; i++)
            {
                if (document.Pages[i].Reference?.ObjectID == pageRef.ObjectID)
                {
                    return i;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// /Rect corners may come in any order, and Min/Max put them as lower-left then upper-right:
    /// [200 700 100 650] gives (100, 650, 200, 700).
    /// </summary>
    private static FieldBounds? GetBounds(PdfAcroField field)
    {
        if (!field.Elements.ContainsKey("/Rect"))
        {
            return null;
        }
        var rect = field.Elements.GetRectangle("/Rect");
        return new FieldBounds(
            Math.Min(rect.X1, rect.X2),
            Math.Min(rect.Y1, rect.Y2),
            Math.Max(rect.X1, rect.X2),
            Math.Max(rect.Y1, rect.Y2));
    }
}
