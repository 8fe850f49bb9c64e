/*
 * Declares an abstract OWIN middleware base that only passes the next component upward.
 */
using Microsoft.Owin;

namespace MILARIA
{
    public abstract class FleckMiddleware : OwinMiddleware
    {
        public FleckMiddleware(OwinMiddleware next) : base(next)
        {

        }
    }
}
