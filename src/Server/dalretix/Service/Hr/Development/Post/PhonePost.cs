/*
 * Phone-client variant of Post; all behaviour comes from the Post base.
 */
namespace prileVex.Hr
{
    class PhonePost :Post 
    {
    }
}
