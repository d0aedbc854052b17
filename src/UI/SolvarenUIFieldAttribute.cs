/*
 * Abstract attribute for fields only; each subclass decides in CreateUIForField how to build UI
 * for the marked field in the container and register it with the host, and MeansImplicitUse tells
 * JetBrains analyzers that marked fields count as used.
 */
using JetBrains.Annotations;
using System;
using System.Reflection;

namespace BelbeVo.UI
{
    [AttributeUsage(AttributeTargets.Field)]
    [MeansImplicitUse]
    public abstract class SolvarenUIFieldAttribute : Attribute
    {
        public abstract void CreateUIForField(ISolvarenUIContainer container, ISolvarenUIGroup host, FieldInfo fieldInfo);
    }
}
