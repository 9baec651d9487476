/*
 * Declares a Phone kind of XtDetail that adds no members to its base.
 */
using prileVex.Helper;

namespace prileVex.Sa
{
    class PhoneXtDetail : XtDetail
    {

    }
}
