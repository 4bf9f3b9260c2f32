/*
 * Maps one detected form field to a profile field and returns a MappingResult.
 */
namespace PdfTool.Domain.Forms;

public interface IFieldMapper
{
    MappingResult MapToProfileField(DetectedFormField field);
}
