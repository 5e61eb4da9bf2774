/*
 * Sets up SignalR with a JSON serializer that camel-cases the property names of the application's
 * own types while leaving SignalR's protocol types as declared. It then maps the hub endpoint,
 * with detailed errors switched by Global.AreDetailedErrorsEnabled.
 */
using System;
using System.Reflection;
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Infrastructure;
using Microsoft.Owin;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Owin;

namespace Scada.WebEngine.WebApplication
{
    /// <summary>
    /// Contract resolver.
    /// </summary>
    public class SignalRContractResolver : IContractResolver
    {
        /// <summary>
        /// Camel case resolver.
        /// </summary>
        private readonly IContractResolver _camelCaseContractResolver;
        
        /// <summary>
        /// Default resolver.
        /// </summary>
        private readonly IContractResolver _defaultContractResolver;
        
        /// <summary>
        /// Assembly.
        /// </summary>
        private readonly Assembly _assembly;


        /// <summary>
        /// c'tor
        /// </summary>
        public SignalRContractResolver()
        {
            _defaultContractResolver = new DefaultContractResolver();
            _camelCaseContractResolver = new CamelCasePropertyNamesContractResolver();
            // Any type from the assembly that defines SignalR's Connection counts as a SignalR
            // type.
            _assembly = typeof(Connection).Assembly;
        }
        
        /// <summary>
        /// Resolves contract.
        /// </summary>
        /// <param name="type">Type of object.</param>
        /// <returns></returns>
        public JsonContract ResolveContract(Type type)
        {
            // For example AuthResult.ServerSalt is written as serverSalt, while SignalR's own
            // response types keep their PascalCase names, which its client script reads.
            if (type.Assembly.Equals(_assembly))
                return _defaultContractResolver.ResolveContract(type);
            return _camelCaseContractResolver.ResolveContract(type);
        }
    }

    /// <summary>
    /// Startup.
    /// </summary>
    public class Startup
    {
        /// <summary>
        /// Настройка SignalR
        /// </summary>
        /// <param name="app"></param>
        public void Configuration(IAppBuilder app)
        {
            // https://github.com/SignalR/SignalR/issues/2771
            var jsonSerializerSettings = new JsonSerializerSettings();
            jsonSerializerSettings.ContractResolver = new SignalRContractResolver();
            var serializer = JsonSerializer.Create(jsonSerializerSettings);
            var resolver = GlobalHost.DependencyResolver;
            // Registering the serializer in GlobalHost's resolver replaces the one SignalR would
            // create, and it is done before MapSignalR so the mapped hubs pick it up.
            resolver.Register(typeof(JsonSerializer), () => serializer);

            // Установка параметров SignalR
            var hubConfiguration = new HubConfiguration {EnableDetailedErrors = Global.AreDetailedErrorsEnabled};
            // With detailed errors on, exceptions rethrown from ScadaHub carry their messages to
            // the client; otherwise SignalR sends a generic error.
            app.MapSignalR(hubConfiguration);
        }
    }
}
