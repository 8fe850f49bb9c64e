// Stands in for Microsoft.Owin's AppBuilder and AppBuilderUseExtensions (the Microsoft.Owin package is not served).
// Middlewares are OwinMiddleware types, built into one chain in the order they were added; a request that no
// middleware answers gets 404.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Owin;
using Owin;

namespace Microsoft.Owin.Builder
{
    public class AppBuilder : IAppBuilder
    {
        private readonly List<Tuple<Type, object[]>> _middlewares = new List<Tuple<Type, object[]>>();

        public AppBuilder()
        {
            Properties = new Dictionary<string, object>(StringComparer.Ordinal);
        }

        public IDictionary<string, object> Properties { get; private set; }

        public IAppBuilder Use(object middleware, params object[] args)
        {
            var type = middleware as Type;
            // Only OwinMiddleware types are taken here; the library's AppBuilder also takes
            // delegates and middleware instances and converts between signatures, while this stub
            // throws NotSupportedException for them.
            if (type == null || !typeof(OwinMiddleware).IsAssignableFrom(type))
                throw new NotSupportedException("Only OwinMiddleware types can be used: " + middleware);
            _middlewares.Add(Tuple.Create(type, args ?? new object[0]));
            return this;
        }

        /// <summary>
        /// The returnType argument is ignored: this stub always returns a Func taking the
        /// environment dictionary and returning a Task, where the library's Build converts the
        /// pipeline to the requested type.
        /// </summary>
        public object Build(Type returnType)
        {
            OwinMiddleware next = new NotFoundMiddleware();
            for (int i = _middlewares.Count - 1; i >= 0; i--)
            {
                var ctorArgs = new List<object> { next };
                ctorArgs.AddRange(_middlewares[i].Item2);
                next = (OwinMiddleware)Activator.CreateInstance(_middlewares[i].Item1, ctorArgs.ToArray());
            }
            var first = next;
            Func<IDictionary<string, object>, Task> app = env => first.Invoke(new OwinContext(env));
            return app;
        }

        public IAppBuilder New()
        {
            return new AppBuilder();
        }

        private class NotFoundMiddleware : OwinMiddleware
        {
            public NotFoundMiddleware() : base(null) { }

            public override Task Invoke(IOwinContext context)
            {
                context.Response.StatusCode = 404;
                return Task.FromResult(0);
            }
        }
    }
}

namespace Owin
{
    public static class AppBuilderUseExtensions
    {
        public static IAppBuilder Use<T>(this IAppBuilder app, params object[] args)
        {
            return app.Use(typeof(T), args);
        }
    }
}
