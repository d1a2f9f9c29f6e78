/*
 * The three form kinds listed for the Iris provider.
 */
namespace zendeDex.Services.Filing;

public enum IrisProviderFormKind
{
    W2,
    W3,
    Form1099Nec
}
