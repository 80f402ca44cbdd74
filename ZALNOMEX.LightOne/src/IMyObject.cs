#region Using
using System;
#endregion

namespace ZALNOMEX.LightOne
{
    /// <summary>
    /// Interface for all business classes.
    /// </summary>
    internal interface IMyObject
    {
        /// <summary>
        /// Current instance Id.
        /// </summary>
        Guid Id { get; }
        /// <summary>
        /// Current instance class name.
        /// </summary>
        string ClassName { get; }
        /// <summary>
        /// Current instance LastPersistence;
        /// </summary>
        DateTime LastPersistence { get; }
    }
}
