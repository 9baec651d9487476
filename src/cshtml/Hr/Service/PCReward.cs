/*
 * Reward service for the PC client, using all of Reward's inherited behaviour unchanged.
 */
namespace prileVex.Hr
{
    internal class PcReward : Reward
    {
    }
}
