// Stand-in for the activation (licence) service, an outside host that can't be had here.
// It always refuses: no key is made or accepted.
using prileVex.Helper;

namespace Activation
{
    public static class ActivationService
    {
        public static Response Active(string cmsKey, int corpId)
        {
            return new Response { statusCode = "error", message = "激活失败：激活码无效！" };
        }
    }
}
