/*
 * Contract for taking resources back from a pool, through Accept for working resources or
 * AcceptBroken for ones that need repair, plus disposal.
 */
using System;

namespace PoolKit
{
    internal interface IAcceptor<TResource> : IDisposable
    {
        void Accept(TResource resource);
        void AcceptBroken(TResource resource);
    }
}
