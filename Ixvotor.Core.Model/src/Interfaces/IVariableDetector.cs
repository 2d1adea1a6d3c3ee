/*
 * Declares one generic lookup that takes a variable name and returns a List<T>, where T must
 * implement ICopiable<T>.
 */
using System;
using System.Collections.Generic;
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model.Interfaces
{
    [DocBrowsable(DocBrowsableState.Never)]
    public interface IVariableDetector
    {
        List<T> Detect<T>(String varName) where T : ICopiable<T>;
    }
}
