#region Using
#endregion

namespace ZALNOMEX.LightOne
{
    /// <summary>
    /// Keys of a MyObject instance.
    /// </summary>
    public enum KeyField { 
        ID, ClassName, LastPersistence
    }

    /// <summary>
    /// Declare the kind of LightOne can handle the database string.
    /// </summary>
    public enum SqlCaseTransform : byte
    {
        /// <summary>
        /// The instructions runs as declared in code.
        /// </summary>
        None,
        /// <summary>
        /// The instructions runs all declared in lower case.
        /// </summary>
        Lower,
        /// <summary>
        /// The instructions runs all declared in upper case.
        /// </summary>
        Upper
    }
}
