using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;
using ALVORIA.Configuration;
using System;
using System.Activities;


namespace ALVORIA.CustomChannelManagement
{
    /// <summary>
    /// Manager bound to the "DocumentsCorePack" settings product, never as a configuration plugin,
    /// so only the non-configuration filter applies to its settings query.
    /// </summary>
    public class CustomChannelManager : PluginBase.PluginManagement
    {
        public CustomChannelManager(IServiceProvider serviceProvider) : base(serviceProvider, "DocumentsCorePack", false) { }
        public CustomChannelManager(CodeActivityContext executionContext) : base(executionContext, "DocumentsCorePack", false) { }

        /// <summary>
        /// Return Proxy from entityreference role as input parameter
        /// </summary>
        /// <typeparam name="T">proxy instance</typeparam>
        /// <param name="inParamName">parameter name</param>
        /// <returns></returns>
        private T GetProxyFromParameters<T>(string inParamName, Func<string, Entity> entitySource) where T : CrmProxy
        {
            return CrmProxy.CrmProxyFactory<T>(this, entitySource(inParamName));
        }

        /// <summary>
        /// Retrive Entity from pre entities images
        /// </summary>
        /// <param name="inImageName"></param>
        /// <returns></returns>
        private Entity GetPreEntityImage(string inImageName)
        {
            // A missing image is traced together with the keys that do exist, and null goes back
            // so the proxy factory returns null instead of throwing.
            if (Context.PreEntityImages.Contains(inImageName)) return Context.PreEntityImages[inImageName];
            else
            {
                string keys = "";
                foreach (var k in Context.PreEntityImages.Keys) keys += k + ", ";
                Information("GetPreEntityImage", "Image <" + inImageName + "> not available, Keys: " + keys);

                return null;
            }
        }

        /// <summary>
        /// Return Proxy from entityreference role as input parameter
        /// </summary>
        /// <typeparam name="T">proxy instance</typeparam>
        /// <param name="inParamName">parameter name</param>
        /// <returns></returns>
        public T GetProxyFromInputParameters<T>(string inParamName) where T : CrmProxy
        {
            return GetProxyFromParameters<T>(inParamName, InputParameter<Entity>);
        }
        /// <summary>
        /// Return Proxy from entityreference role as output parameter
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="inParamName"></param>
        /// <returns></returns>
        public T GetProxyFromOutputParameters<T>(string inParamName) where T : CrmProxy
        {
            return GetProxyFromParameters<T>(inParamName, OutputParameter<Entity>);
        }
        /// <summary>
        /// Return Proxy from entityreference role as pre image
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="inPreImageName"></param>
        /// <returns></returns>
        public T GetProxyFromPreEntityImage<T>(string inPreImageName) where T : CrmProxy
        {
            // The image name is resolved through GetPreEntityImage, so an unknown name yields null
            // rather than an exception.
            return GetProxyFromParameters<T>(inPreImageName, GetPreEntityImage);
        }

        private void RemoteOnTrace(string inMethod, string inMessage)
        {
            Information(inMethod, inMessage);
        }
    }
}
