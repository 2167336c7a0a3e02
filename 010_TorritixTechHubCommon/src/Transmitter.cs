using System;
using System.Collections.Generic;

namespace Torritix.TechHub.Common
{
    /// <summary>
    /// Defines behavior for interacting with vendor-specific diagnostics and information servers.
    ///
    /// Currently, Astra and Audit are the only valid Transmitters. More may be added in the future.
    /// </summary>
    public abstract class Transmitter : IEquatable<Transmitter>
    {
        /// <summary>
        /// Equatable requires an `Equals` method for implementations.
        /// </summary>
        /// <param name="other">the other transmitter to test equivalency with</param>
        /// <returns>true if other transmitter equals this one.</returns>
        public abstract bool Equals(Transmitter other);

        /// <summary>
        /// Instance of a <see cref="Astra"/> transmitter.
        /// </summary>
        public static Astra Astra => new Astra();

        /// <summary>
        /// Instance of a <see cref="Audit"/> transmitter.
        /// </summary>
        public static Audit Audit => new Audit();

        /// <summary>
        /// All transmitters that are currently valid.
        /// </summary>
        /// <returns>All valid transmitters.</returns>
        public static IReadOnlyList<Transmitter> All()
        {
            // Astra and Audit build a new instance on every access, so each call returns a fresh
            // list of new objects. Compare them with Equals, not by reference.
            return new List<Transmitter>
            {
                Astra,
                Audit
            };
        }

        /// <summary>
        /// Name of transmitter.
        /// </summary>
        public virtual string Name
        {
            get
            {
                // This is the runtime type name, "Astra" or "Audit", unless a subclass overrides
                // Name.
                return GetType().Name;
            }
        }
    }
}
