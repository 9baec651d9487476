/*
 * Empty subclasses of SysDept, one for PC clients and one for phone clients, that add no behaviour
 * of their own.
 */
namespace prileVex.Sys
{
    class PcSysDept : SysDept
    {
    }

    class PhoneSysDept : SysDept
    {
    }
}
