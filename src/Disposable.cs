using System;

namespace SELVEREN.Common
{
    /// <summary>
    /// Base for disposable classes: Dispose runs DisposeManagedFields once, and the object counts
    /// as disposed only after it has run.
    /// </summary>
    public abstract class Disposable : IDisposable
    {
        private bool _isDisposed;

        public void Dispose()
        {
            if (_isDisposed)
                return;

            DisposeManagedFields();
            _isDisposed = true;
        }

        protected virtual void DisposeManagedFields()
        {
        }

        protected void ThrowIfDisposed()
        {
            if (_isDisposed)
                throw new ObjectDisposedException(GetType().Name);
        }
    }
}
