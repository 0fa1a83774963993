/*
 * Modes saved in General settings; only Trial keeps its trial start date.
 */
namespace HistcopySettings.Models;

internal enum Mode
{
    Lite,
    Trial,
    Standard,
}
