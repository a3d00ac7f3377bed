// Stand-in for the CommServe's native global-params library: sets a global param on the CommServe stand-in.
namespace AppMgrCppSharp
{
    public class CVGlobalParamCppSharp
    {
        /// <returns> 0 when the param is set. </returns>
        public long set(string name, string value) => CommServRef.SetGlobalParam(name, value);
    }
}
