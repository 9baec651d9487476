/*
 * Base for item services. Number answers with the NotOffered message unless a subclass overrides
 * it.
 */
using prileVex.Helper;

namespace prileVex.Wh
{
    /// <summary>
    /// 物品
    /// </summary>
    abstract class Item : BaseService
    {
        /// <summary>
        /// 显示各类物品的数量
        /// </summary>
        public virtual ViewResponse Number(string requestXml)
        {
            // The statusCode stays "error" because the ViewResponse constructor sets it.
            return new ViewResponse { message = NotOffered };
        }
    }
}
