/*
 * Declares the phone variant of the shift service; it adds nothing and uses SysShift unchanged.
 */
using prileVex.Helper;

namespace prileVex.Sys
{
    class PhoneSysShift : SysShift
    {
    }
}
