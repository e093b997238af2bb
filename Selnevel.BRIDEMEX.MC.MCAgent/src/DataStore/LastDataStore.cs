using System;
using Selnevel.BRIDEMEX.MC.Agent.Task;
using NLog;

namespace Selnevel.BRIDEMEX.MC.MCAgent.DataStore
{
    /// <summary>
    /// 上一次采集数据存储服务类
    /// </summary>
    public class LastDataStore : IDisposable, ILastDataStore
    {
        #region Variables Declaration
        /// <summary>
        /// Each instance creates and owns its own provider, and only Dispose releases it.
        /// </summary>
        private readonly Selnevel.BRIDEMEX.MC.Agent.Task.LastDataStore.LastDataProvider provider = new Selnevel.BRIDEMEX.MC.Agent.Task.LastDataStore.LastDataProvider();
        private bool disposed;
        #endregion
        #region ILastDataStore
        /// <summary>
        /// 释放对象
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// 释放对象
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls release the provider only once.
            if (!this.disposed)
            {
                // The provider is released only on the explicit Dispose path; the finalizer path
                // must not touch other managed objects.
                if (disposing && this.provider != null)
                {
                    this.provider.Dispose();
                }

                this.disposed = true;
            }
        }

        /// <summary>
        /// Gets the last data.
        /// </summary>
        /// <typeparam name="T">The type of the data.</typeparam>
        /// <param name="name">The name.</param>
        /// <param name="source">The source.</param>
        /// <returns>The asset info</returns>
        public LastData<T> GetLastData<T>(string name, Guid source) where T : class
        {
            // Without a provider this returns null rather than throwing.
            return this.provider?.GetLastData<T>(name, source);
        }

        /// <summary>
        /// Sets the last data.
        /// </summary>
        /// <typeparam name="T">The type of the data.</typeparam>
        /// <param name="name">The name.</param>
        /// <param name="source">The source.</param>
        /// <param name="data">The data.</param>
        public void SetLastData<T>(string name, Guid source, T data) where T : class
        {
            // Without a provider the write is silently skipped.
            this.provider?.SetLastData(name, source, data);
        }
        #endregion //ILastDataStore
    }
}
