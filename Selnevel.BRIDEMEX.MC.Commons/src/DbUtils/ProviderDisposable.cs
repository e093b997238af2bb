/*
 * Base class for providers that own a DbContext accessor; Dispose releases that accessor at most
 * once, and only on an explicit Dispose, never from a finalizer path.
 */
using System;
using System.Data.Entity;

namespace Selnevel.BRIDEMEX.MC.Commons.DbUtils {

  public abstract class ProviderDisposable : IDisposable {

    protected readonly IDbDisposable<DbContext> DbAccessor;
    private bool disposed = false;

    protected ProviderDisposable(IDbDisposable<DbContext> dbAccessor) {
      this.DbAccessor = dbAccessor;
    }

    public void Dispose() {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing) {
      if (!disposed)
        if (disposing && DbAccessor != null)
          DbAccessor.Dispose();
      disposed = true;
    }

  }

}
