namespace ObroVio.Handlers
{
    /// <summary>
    /// Extension methods for <see cref="ZRoutedRpc.RoutedRPCData"/> class.
    /// </summary>
    public static class RoutedRPCDataExtensions
    {
        /// <summary>
        /// Deserializes method data from given package to current instance.
        /// </summary>
        public static void DeserializeFrom(this ZRoutedRpc.RoutedRPCData routedRpcData, ref ZPackage sourcePackage)
        {
            // Fields must be read in the order they were written: message id, sender, target peer,
            // target ZDO, method hash, then the length-prefixed parameters. Reordering shifts
            // every field that follows.
            routedRpcData.m_msgID = sourcePackage.ReadLong();
            routedRpcData.m_senderPeerID = sourcePackage.ReadLong();
            routedRpcData.m_targetPeerID = sourcePackage.ReadLong();
            routedRpcData.m_targetZDO = sourcePackage.ReadZDOID();
            routedRpcData.m_methodHash = sourcePackage.ReadInt();
            // Parameters are copied into the existing m_parameters package, replacing its
            // contents. That package must not be null.
            sourcePackage.ReadPackageTo(ref routedRpcData.m_parameters);
        }


        /// <summary>
        /// Sets all field of given instance to default values.
        /// </summary>
        public static void Clear(this ZRoutedRpc.RoutedRPCData routedRpcData)
        {
            routedRpcData.m_msgID = default;
            routedRpcData.m_senderPeerID = default;
            routedRpcData.m_targetPeerID = default;
            routedRpcData.m_targetZDO = default;
            routedRpcData.m_methodHash = default;
            // The parameters package is emptied, not replaced, so it can be reused. A null package
            // stays null.
            routedRpcData.m_parameters?.Clear();
        }
    }
}
