/*
 * Declares a PC kind of XtDetail that adds no members to its base.
 */
using prileVex.Helper;

namespace prileVex.Sa
{
    class PcXtDetail : XtDetail
    {

    }
}
