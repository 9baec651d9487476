/*
 * Picks the Reward variant by client name: "Phone" gives PhoneReward, while "PC", null and any
 * other value give PcReward, matched case-sensitively.
 */
using System.Web;

namespace prileVex.Hr
{
    /// <summary>
    /// 工厂模式实现静态工厂方法
    /// </summary>
    class RewardFactory
    {
        public static Reward CreateInstance(string pdClient)
        {
            Reward reward = null;
            if (pdClient=="PC")
            {
                reward = new PcReward();
            }
            else if(pdClient=="Phone")
            {
                reward=new PhoneReward();
            }
            else
            {
                reward=new PcReward();
            }
            return reward;
        }
    }
}
