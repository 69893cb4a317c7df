/*
 * Keeps one process-wide list of disposables, which Dispose() disposes in insertion order and then
 * empties.
 */
using System;
using System.Collections;
using DvtkData.Dictionary;

namespace Wrappers
{
    public abstract class MDisposableResources
    {
        static private ArrayList pDisposables = new ArrayList();

        static public void AddDisposable(IDisposable pDisposable)
        {
            pDisposables.Add(pDisposable);
        }
        static public void RemoveDisposable(IDisposable pDisposable)
        {
            pDisposables.Remove(pDisposable);
        }
        static public void Dispose()
        {
            // An object added twice is disposed twice, and RemoveDisposable drops only one of its
            // entries.
            for (int i = 0; i < pDisposables.Count; i++)
            {
                ((IDisposable)pDisposables[i]).Dispose();
            }
            pDisposables.Clear();
        }
    }
}
