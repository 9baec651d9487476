namespace prileVex.Unit
{
    abstract class Driver : BaseService
    {
    }
}
