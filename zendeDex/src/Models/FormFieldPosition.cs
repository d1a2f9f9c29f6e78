namespace zendeDex.Models;

/// <summary>Where one field is printed on a form page, in points from the top left; a Page of 0 means page 1.</summary>
public class FormFieldPosition
{
    public string FieldName { get; set; } = string.Empty;
    public double X { get; set; }
    public double Y { get; set; }
    public double FontSize { get; set; }
    public int Page { get; set; }
}
