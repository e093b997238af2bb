/*
 * Describes a named package with its update definitions and an initialization action.
 */
using System;

namespace Selnevel.BRIDEMEX.MC.Commons.Packages
{
    public interface IPkgUpdater
    {
        string PkgName { get; }
        UpdateDef[] Updates { get; }
        Action Init { get; }
    }
}
