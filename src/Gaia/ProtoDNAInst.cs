using System;
using UnityEngine;

namespace Gaia {
    /// <summary>
    /// Defines a single instance of a ProtoDNA object used in the Proto Chain processing.
    /// </summary>
    [Serializable]
    public struct ProtoDNAInst {
        #region Variables

        /// <summary>
        /// ProtoDNA instance 
        /// </summary>
        public ResourceProtoDNA dna;
        /// <summary>
        /// Location of proto instance in world units
        /// </summary>
        public Vector3 locationWU;
        /// <summary>
        /// Location of proto instance in terrain units
        /// </summary>
        public Vector3 locationTU;
        /// <summary>
        /// The current DNA "age" for the position. Used to determine ovearll "wear". An example might be small trees that are over a certain age get clipped away
        /// if they are too closed to other objects in later stages of a proto chain.
        /// </summary>
        public int age;

        #endregion
    }
}
