using System;
using System.Diagnostics.CodeAnalysis;

namespace ObriMex.Annotations
{
    /// <summary>
    /// Marker only; marks collection or task items that are never null.
    /// </summary>
    [AttributeUsage(
        AttributeTargets.Method | AttributeTargets.Property |
        AttributeTargets.Parameter | AttributeTargets.Field | AttributeTargets.Delegate)]
    public sealed class ItemNotNullAttribute : Attribute
    { }

    /// <summary>
    /// Marker only; marks collection or task items that may be null.
    /// </summary>
    [AttributeUsage(
        AttributeTargets.Method | AttributeTargets.Property |
        AttributeTargets.Parameter | AttributeTargets.Field | AttributeTargets.Delegate)]
    public sealed class ItemCanBeNullAttribute : Attribute
    { }

    /// <summary>
    /// Marker only; marks a string parameter that should hold the caller's parameter name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class InvokerParameterNameAttribute : Attribute
    { }

    /// <summary>
    /// Indicates that the value of the marked type (or its derivatives)
    /// cannot be compared using '==' or '!=' operators and <c>Equals()</c>
    /// should be used instead. However, using '==' or '!=' for comparison
    /// with <c>null</c> is always permitted.
    /// </summary>
    /// <example><code>
    /// [CannotApplyEqualityOperator]
    /// class NoEquality { }
    /// class UsesNoEquality
    /// {
    ///     void Test()
    ///     {
    ///         var ca1 = new NoEquality();
    ///         var ca2 = new NoEquality();
    ///         if (ca1 != null) { } // OK
    ///         bool condition = ca1 == ca2; // Warning
    ///     }
    /// }
    /// </code></example>
    [AttributeUsage(
        AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Struct)]
    public sealed class CannotApplyEqualityOperatorAttribute : Attribute
    { }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class LocalizationRequiredAttribute : Attribute
    {
        /// <summary>
        /// Without an argument the target counts as requiring localisation.
        /// </summary>
        public LocalizationRequiredAttribute() : this(true)
        { }

        public LocalizationRequiredAttribute(bool required)
        {
            Required = required;
        }

        public bool Required { get; private set; }
    }

    /// <summary>
    /// When applied to a target attribute, specifies a requirement for any type marked
    /// with the target attribute to implement or inherit specific type or types.
    /// </summary>
    /// <example><code>
    /// [BaseTypeRequired(typeof(IComponent)] // Specify requirement
    /// public class ComponentAttribute : Attribute { }
    /// 
    /// [Component] // ComponentAttribute requires implementing IComponent interface
    /// public class MyComponent : IComponent { }
    /// </code></example>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true), BaseTypeRequired(typeof(Attribute))]
    public sealed class BaseTypeRequiredAttribute : Attribute
    {
        /// <summary>
        /// NotNull here is an attribute type from outside this file.
        /// </summary>
        public BaseTypeRequiredAttribute([NotNull] Type baseType)
        {
            BaseType = baseType;
        }

        [NotNull] public Type BaseType { get; private set; }
    }

    /// <summary>
    /// Indicates that a parameter is a delegate which is invoked synchronously within the method call itself.
    /// 
    /// This allows the nullity analysis to consider preconditions for some calls.
    /// </summary>
    /// <example><code>
    /// void ThrowIfNull<T>([NoEnumeration] T v, [InstantHandle] Func<string> message)
    ///   where T : class
    /// {
    ///   if (v == null)
    ///     throw new ArgumentNullException(message());  // Warning: Proper nullity precondition inferred, so this check is redundant
    /// }
    /// </code></example>
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class InstantHandleAttribute : Attribute
    {
    }

    /// <summary>
    /// Indicates that the marked method is pure. Pure methods do not change
    /// object state and may be candidates for refactoring.
    ///
    /// Methods marked with this attribute can be safely evaluated at compilation time,
    /// e.g. using Roslyn analysers.
    /// </summary>
    /// <example><code>
    /// [Pure]
    /// int GetLength(string str)
    /// {
    ///   return str.Length;
    /// }
    ///
    /// // Error: expression always evaluates to 0
    /// if (GetLength("Abc") == 0) {} 
    /// </code></example>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class PureAttribute : Attribute { }

    /// <summary>
    /// Marker only; the method raises INotifyPropertyChanged.PropertyChanged for the named property.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute
    { }
}
