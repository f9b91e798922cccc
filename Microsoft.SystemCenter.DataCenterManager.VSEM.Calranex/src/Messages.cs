/*
 * Holds shared message text; its one constant reports that an unrecognized id was passed.
 */
namespace Microsoft.SystemCenter.DataCenterManager.VSEM.Calranex
{
    using System.Diagnostics.CodeAnalysis;
    using System.Security.Cryptography.X509Certificates;

    internal static class Messages
    {
        public const string UnrecognizedId = "Unrecognized id is passed";
    }    
}
