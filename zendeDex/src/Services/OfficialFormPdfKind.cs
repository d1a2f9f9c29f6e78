/*
 * The four official forms this PDF kind enum covers.
 */
namespace zendeDex.Services;

public enum OfficialFormPdfKind
{
    Form941,
    Form940,
    Nc5,
    Nc3,
}
