/*
 * Reward service for the Phone client, using all of Reward's inherited behaviour unchanged.
 */
namespace prileVex.Hr
{
    internal class PhoneReward : Reward
    {
    }
}
