/*
 * Defines a memberless marker attribute that can only be placed on modules.
 */
using System;

namespace lorneNor.NetcodePatcher
{
    [AttributeUsage(AttributeTargets.Module)]
    internal class NetcodePatchedAssemblyAttribute : Attribute
    { }
}
