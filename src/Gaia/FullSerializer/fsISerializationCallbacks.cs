namespace Gaia.FullSerializer {
    /// <summary>
    /// Invoked if a type implements fsObject and uses one of the
    /// fsObjectAttribute.CreateInstance methods
    /// </summary>
    public interface fsISerializationCallbacks {
        /// <summary>
        /// Lets an object run code around each serialize and deserialize step; the ref data can be
        /// read or replaced.
        /// </summary>
        void OnBeforeSerialize(System.Type storageType);
        void OnAfterSerialize(System.Type storageType, ref fsData data);

        void OnBeforeDeserialize(System.Type storageType, ref fsData data);
        void OnAfterDeserialize(System.Type storageType);
    }
}
