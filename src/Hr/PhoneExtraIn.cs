namespace prileVex.Hr
{
    //手机的实现
    class PhoneExtraIn : ExtraIn
    {
    }
}
