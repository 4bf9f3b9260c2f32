/*
 * Fills a PDF's AcroForm fields from a map of field names to values and saves the result to a new
 * path. The async entry point runs the synchronous fill on the thread pool, and the token only
 * governs whether that work starts. The fill walks the field tree down to its leaves, uses typed
 * setters where they fit and otherwise writes a raw /V. Any such fallback also sets
 * /NeedAppearances so the viewer redraws those fields. Errors come back as a failed SaveResult
 * carrying the exception message instead of being thrown.
 */
using PdfSharp.Pdf.AcroForms;
using PdfSharp.Pdf.IO;
using PdfTool.Domain.Documents;
using PdfTool.Domain.Forms;

namespace PdfTool.PdfEngine.Forms;

public sealed class AcroFormFillWriter : IFormFillWriter
{
    public Task<SaveResult> FillAndSaveAsync(
        string sourcePath,
        string destinationPath,
        IReadOnlyDictionary<string, string> valuesByFieldName,
        CancellationToken ct) => Task.Run(() => FillAndSave(sourcePath, destinationPath, valuesByFieldName), ct);

    private static SaveResult FillAndSave(
        string sourcePath,
        string destinationPath,
        IReadOnlyDictionary<string, string> valuesByFieldName)
    {
        try
        {
            using var document = PdfReader.Open(sourcePath);
            // Checked before touching document.AcroForm, so a PDF without a form returns a clear
            // message instead of failing later.
            if (!document.Internals.Catalog.Elements.ContainsKey("/AcroForm"))
            {
                return new SaveResult(false, "This PDF has no fillable AcroForm fields.");
            }

            var needAppearances = false;
            foreach (var field in EnumerateTerminalFields(document.AcroForm.Fields))
            {
                // Unnamed fields and fields with no entry in the map keep their existing values.
                if (string.IsNullOrEmpty(field.Name) || !valuesByFieldName.TryGetValue(field.Name, out var value))
                {
                    continue;
                }

                try
                {
                    if (!TrySetValue(field, value))
                    {
                        needAppearances = true;
                    }
                }
                catch
                {
                    // A setter that throws does not abort the fill; the field is treated like an
                    // unsupported one: its raw /V is written and left for the viewer to redraw.
                    field.Elements.SetString("/V", value);
                    needAppearances = true;
                }
            }

            if (needAppearances)
            {
                document.AcroForm.Elements.SetBoolean("/NeedAppearances", true);
            }

            // Runs before Save so the marker is written into the output, even when no field
            // matched.
            DocumentProvenance.MarkModified(document);
            document.Save(destinationPath);
            return new SaveResult(Success: true, Error: null);
        }
        catch (Exception ex)
        {
            return new SaveResult(false, ex.Message);
        }
    }

    private static bool TrySetValue(PdfAcroField field, string value)
    {
        switch (field)
        {
            case PdfTextField text:
                text.Text = value;
                return true;
            case PdfCheckBoxField checkBox:
                // Only text that bool.TryParse reads as true, such as "True", checks the box;
                // "yes" or "" unchecks it.
                checkBox.Checked = bool.TryParse(value, out var isChecked) && isChecked;
                return true;
            // A non-integer value such as "B" falls through to the raw /V fallback.
            case PdfRadioButtonField radioButton when int.TryParse(value, out var selectedIndex):
                radioButton.SelectedIndex = selectedIndex;
                return true;
            default:
                // Choice fields, push buttons, and other widgets don't round-trip
                // through these three typed setters cleanly; a raw /V assignment
                // plus NeedAppearances is the best-effort fallback.
                field.Elements.SetString("/V", value);
                return false;
        }
    }

    private static IEnumerable<PdfAcroField> EnumerateTerminalFields(PdfAcroField.PdfAcroFieldCollection fields)
    {
        for (var index = 0; index < fields.Count; index++)
        {
            var field = fields[index];
            // Fields with kids are treated as containers; recursion yields only leaves,
            // depth-first in collection order.
            if (field.HasKids)
            {
                foreach (var child in EnumerateTerminalFields(field.Fields))
                {
                    yield return child;
                }
            }
            else
            {
                yield return field;
            }
        }
    }
}
