using prileVex.Helper;
using prileVex.Services;
using prileVex.Models;

namespace prileVex.Sys
{
    class PhoneSysShift : SysShift
    {
    }
}
