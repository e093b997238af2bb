/*
 * Marks a class with a flag attribute that carries no data and can appear at most once.
 */
using System;

namespace Selnevel.BRIDEMEX.MC.Agent.Task
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class AutoStartAttribute : Attribute
    {
        public AutoStartAttribute() { }
    }
}
