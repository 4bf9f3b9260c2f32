/*
 * Builds a one-page AcroForm by hand and runs it through detection, profile mapping and filling,
 * then checks the mapper's label and field-name rules case by case. FormPdf writes three text
 * widgets into the test's own folder. The smart-fill test reads that file with AcroFormDetector
 * and maps each field with DictionaryFieldMapper. It keeps only the fields whose key the profile
 * holds, fills them with AcroFormFillWriter, and detects the output again to read the values back.
 */
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfTool.Domain.Forms;
using PdfTool.Intelligence.Mapping;
using PdfTool.PdfEngine.Forms;
using PdfTool.Vault;

namespace PdfTool.Tests;

public class FormsTests
{
    /// <summary>
    /// xUnit makes a new class instance for each test, so every test gets its own temporary folder.
    /// </summary>
    private readonly string _folder = TestFiles.NewFolder();

    /// <summary>One page with three text fields (name, tooltip, top edge), built from raw dictionaries.</summary>
    private string FormPdf()
    {
        var path = Path.Combine(_folder, "form.pdf");
        using var document = new PdfSharp.Pdf.PdfDocument();
        var page = document.AddPage();
        var fields = new PdfArray(document);
        // Each tuple is the field name, its tooltip label (/TU) and its top edge in points; the
        // third field has an empty label, so it can only be matched by its name.
        foreach (var (name, label, top) in new[] { ("txtCognome", "Cognome", 800), ("field2", "Indirizzo email", 760), ("firma", "", 720) })
        {
            var widget = new PdfDictionary(document);
            widget.Elements["/Type"] = new PdfName("/Annot");
            widget.Elements["/Subtype"] = new PdfName("/Widget");
            widget.Elements["/FT"] = new PdfName("/Tx");
            widget.Elements["/T"] = new PdfString(name);
            widget.Elements["/TU"] = new PdfString(label);
            // The box is 200 points wide and 20 high, hanging below the top edge: for top 800 it
            // is (50, 780, 250, 800), which are the bounds the test expects for the first field.
            widget.Elements["/Rect"] = new PdfRectangle(new XPoint(50, top - 20), new XPoint(250, top));
            widget.Elements["/P"] = page.Reference;
            // The widget becomes an indirect object here, so that both arrays can point at it; its
            // Reference is set only after this call.
            document.Internals.AddObject(widget);
            fields.Elements.Add(widget.Reference!);
        }
        // The page gets a copy of the array, so /Annots and the form's /Fields are separate arrays
        // that refer to the same widgets.
        page.Elements["/Annots"] = fields.Clone();
        var form = new PdfDictionary(document);
        form.Elements["/Fields"] = fields;
        document.Internals.AddObject(form);
        // The catalog's /AcroForm entry is what the detector must see to report FormKind.AcroForm.
        document.Internals.Catalog.Elements["/AcroForm"] = form.Reference;
        document.Save(path);
        return path;
    }

    [Fact]
    public async Task Smart_fill_detects_maps_and_fills_fields_from_the_profile()
    {
        var source = FormPdf();
        var detector = new AcroFormDetector();
        var mapper = new DictionaryFieldMapper();
        var profile = new PersonalProfile(LastName: "Rossi", Email: "anna@example.it").ToFieldDictionary();

        Assert.Equal(FormKind.AcroForm, await detector.DetectFormKindAsync(source, default));
        var fields = await detector.DetectFieldsAsync(source, default);
        // The tooltip comes back as the label, the unset value reads as an empty string and the
        // bounds come from /Rect.
        Assert.Equal(new DetectedFormField("txtCognome", "Cognome", FormFieldKind.Text, "", false, 0, new FieldBounds(50, 780, 250, 800)), fields[0]);
        var mappings = fields.Select(mapper.MapToProfileField).ToList();
        Assert.Equal(["LastName", "Email", null], mappings.Select(m => m.ProfileFieldKey));
        // The field with no key is flagged for explicit consent.
        Assert.True(mappings[2].RequiresExplicitConsent);
        // The flagged field has no key, so it gets no value. The writer receives two entries,
        // keyed by PDF field name.
        var values = fields.Zip(mappings)
            .Where(pair => pair.Second.ProfileFieldKey is { } key && profile.ContainsKey(key))
            .ToDictionary(pair => pair.First.FieldName, pair => profile[pair.Second.ProfileFieldKey!]);
        var output = Path.Combine(_folder, "filled.pdf");

        var result = await new AcroFormFillWriter().FillAndSaveAsync(source, output, values, default);

        Assert.True(result.Success, result.Error);
        // The unfilled third field still reads back as an empty string.
        Assert.Equal(["Rossi", "anna@example.it", ""],
            (await detector.DetectFieldsAsync(output, default)).Select(field => field.CurrentValue));
    }

    /// <summary>
    /// Each case builds a text field with no current value and compares the key and the consent
    /// flag as one tuple.
    /// </summary>
    [Theory]
    [InlineData("Nome e cognome", "f1", "FullName", false)]   // the longest keyword wins over "nome"
    [InlineData("Invia il modulo", "f1", null, false)]        // "via" only as a whole word
    [InlineData("Dichiaro di accettare", "f1", null, true)]   // consent stems flag the field
    [InlineData("Città", "f1", "City", false)]                // accents folded
    [InlineData("", "nuovaEmail", "Email", false)]            // camelCase field names split
    public void Mapper_matches_labels_and_field_names(string label, string name, string? key, bool consent)
    {
        var result = new DictionaryFieldMapper().MapToProfileField(new DetectedFormField(name, label, FormFieldKind.Text, null, false));

        Assert.Equal((key, consent), (result.ProfileFieldKey, result.RequiresExplicitConsent));
    }
}
