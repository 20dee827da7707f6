// Stand-in for UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationHandle<T> (Addressables' resource manager):
// a handle on an operation that the localization stand-in finishes at once. A coroutine may yield it (it is an IEnumerator
// that ends when the operation is done).
using System.Collections;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public struct AsyncOperationHandle<TObject> : IEnumerator
    {
        readonly bool done;
        readonly TObject result;

        internal AsyncOperationHandle(TObject result) { this.result = result; done = true; }

        public bool IsDone => done;
        public TObject Result => result;

        object IEnumerator.Current => null;
        bool IEnumerator.MoveNext() => !done;
        void IEnumerator.Reset() { }
    }
}
