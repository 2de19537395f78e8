namespace ObroVio.MessageRouter
{
    /// <summary>
    /// Base class for handlers that process routed RPC data.
    /// </summary>
    public abstract class RpcMethodHandler
    {
        /// <summary>
        /// Process a routed RPC call.
        /// </summary>
        /// <param name="routedRpcData">The routed RPC data that triggered the Process call.</param>
        public abstract bool Process(ZRoutedRpc.RoutedRPCData routedRpcData);
    }
}
