// Stand-in for the Owin package (assembly Owin 1.0.0.0), which no registry serves.
using System;
using System.Collections.Generic;

namespace Owin
{
    /// <summary>Builds an OWIN pipeline.</summary>
    public interface IAppBuilder
    {
        /// <summary>Capabilities and settings of the host and the pipeline.</summary>
        IDictionary<string, object> Properties { get; }

        /// <summary>Adds a middleware to the pipeline.</summary>
        IAppBuilder Use(object middleware, params object[] args);

        /// <summary>Builds the pipeline into a delegate of the given type.</summary>
        object Build(Type returnType);

        /// <summary>Creates a new builder sharing the properties.</summary>
        IAppBuilder New();
    }
}
