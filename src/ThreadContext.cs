/*
 * Context handed to the engine with each document request. Current makes a new instance on every
 * read, and since Save and Apply have empty bodies, it carries no values.
 */
using System.Collections.Generic;
using Telerik.Reporting.Services.Engine;

namespace Telerik.Reporting.Services.AspNetCore
{
    internal class ThreadContext : IThreadContext
    {
        private readonly IDictionary<string, object> context = new Dictionary<string, object>();

        public static ThreadContext Current
        {
            get
            {
                return new ThreadContext();
            }
        }

        private ThreadContext()
        {
            this.Save();
        }

        private void Save()
        {
        }

        public void Apply()
        {
        }
    }
}
