/*
 * Builds, caches and creates runtime subclasses that implement abstract properties marked with
 * NotificationPropertyAttribute. Their getters and setters are routed to AutoBindingObject's
 * GetManagedValue and SetManagedValue, so each property value is stored by property name and
 * assigning it raises change notifications. Every Allocate overload asks GetCachedType for the
 * proxy type and then creates an instance with Activator. GetCachedType emits the subclass once
 * per wrapped type into one shared dynamic module, mirrors the public constructors and overrides
 * each marked property's accessors. The result is kept in a dictionary guarded by a lock, and
 * because the emitted accessors call AutoBindingObject members on the instance, wrapped types are
 * expected to derive from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using Microsoft;

namespace SYMENIA.WPFLibrary.Support
{
    /// <summary>
    /// GetCachedType looks for this marker, inherited attributes included; the marked property must
    /// be abstract and have a public getter and a setter.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class NotificationPropertyAttribute : System.Attribute
    {
    }

    public static class AutoPropertyProxy
    {
        /// <summary>
        /// Activator.CreateInstance(Type) needs a public parameterless constructor on the proxy,
        /// which BuildConstructors supplies when the wrapped type has a public parameterless
        /// constructor.
        /// </summary>
        public static T Allocate<T>()
            where T : class
        {
            return (T)Activator.CreateInstance(GetCachedType(typeof(T)));
        }

        public static object Allocate(Type type)
        {
            return Activator.CreateInstance(GetCachedType(type));
        }

        /// <summary>
        /// The default binder picks the proxy constructor whose parameter types fit the arguments,
        /// so ("x", 3) selects a mirrored (string, int) constructor.
        /// </summary>
        public static object Allocate(Type type,
            params object[] constructorParams)
        {
            return Activator.CreateInstance(GetCachedType(type),
                 BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                 null, constructorParams, System.Globalization.CultureInfo.CurrentCulture
                );
        }

        /// <summary>
        /// The initializer runs after construction, so property assignments made in it already go
        /// through the emitted setters and raise notifications on the new object.
        /// </summary>
        public static T Allocate<T>(Action<T> initalizer)
            where T : class
        {
            Assumes.NotNull(initalizer);
            T out_value = (T)Activator.CreateInstance(GetCachedType(typeof(T)));
            initalizer(out_value);
            return out_value;
        }

        public static T Allocate<T>(params object[] constructorParams)
            where T : class
        {
            return (T)Activator.CreateInstance(GetCachedType(typeof(T)),
                 BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                 null, constructorParams, System.Globalization.CultureInfo.CurrentCulture
                );
        }

        public static T Allocate<T>(Action<T> initalizer,
            params object[] constructorParams)
            where T : class
        {
            Assumes.NotNull(initalizer);
            T out_value = (T)Activator.CreateInstance(GetCachedType(typeof(T)),
                 BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                 null, constructorParams, System.Globalization.CultureInfo.CurrentCulture
                );
            initalizer(out_value);
            return out_value;
        }

        /// <summary>
        /// Builds the proxy type on the first request for typeToWrap; later calls return the same
        /// Type object from the cache.
        /// </summary>
        public static Type GetCachedType(Type typeToWrap)
        {
            Assumes.NotNull(typeToWrap);
            Type out_value;

            // The check and the build happen under one lock, so concurrent first requests produce
            // a single type; defining a second type with the same name in the module would throw.
            lock (_typeWrapperLock)
            {
                if (!_typeWrapperCache.TryGetValue(typeToWrap,
                    out out_value))
                {
                    // The proxy is emitted into a separate dynamic assembly as a subclass, so a
                    // non-public base type is rejected before anything is built.
                    if (!typeToWrap.IsPublic)
                    {
                        throw new InvalidOperationException("wrapped type must be public");
                    }

                    // For example, a wrapped type My.Person yields a public proxy named
                    // "My.Person!PropChangeProxy" with My.Person as its base.
                    TypeBuilder newTypeBuilder = _moduleBuilder.DefineType(
                        typeToWrap.FullName + "!PropChangeProxy",
                        TypeAttributes.Public,
                        typeToWrap);
                    BuildConstructors(typeToWrap, newTypeBuilder);

                    foreach (var pi in typeToWrap.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.GetProperty | BindingFlags.SetProperty))
                    {
                        if (pi.GetCustomAttributes(typeof(NotificationPropertyAttribute), true).Any())
                        {
                            if (!pi.CanRead || !pi.CanWrite)
                            {
                                throw new InvalidOperationException("Property " +
                                    typeToWrap.FullName + "." + pi.Name + " doesn't have a getter and setter");
                            }

                            // GetGetMethod() without an argument finds only a public getter, while
                            // GetSetMethod(true) also accepts a non-public setter.
                            MethodInfo getter = pi.GetGetMethod();
                            MethodInfo setter = pi.GetSetMethod(true);

                            if (getter == null || setter == null)
                            {
                                throw new InvalidOperationException("Property " +
                                    typeToWrap.FullName + "." + pi.Name + " does not have a public getter and setter");
                            }

                            // Both accessors must be abstract so that the emitted overrides are
                            // their only implementation.
                            if (!getter.IsAbstract || !setter.IsAbstract)
                            {
                                throw new InvalidOperationException("Property " +
                                    typeToWrap.FullName + "." + pi.Name + " is not abstract");
                            }

                            WrapGetter(newTypeBuilder, pi);
                            WrapSetter(newTypeBuilder, pi);
                        }
                    }

                    // The type is cached only after CreateType succeeds.
                    out_value = newTypeBuilder.CreateType();

                    _typeWrapperCache.Add(typeToWrap, out_value);
                }
            }

            return out_value;
        }

        /// <summary>
        /// FamANDAssem and Family combine to the Public access value. A virtual method with the
        /// getter's name and signature and without NewSlot overrides the base accessor, so no
        /// property is defined on the proxy and the base property dispatches to it.
        /// </summary>
        private static void WrapGetter(TypeBuilder newTypeBuilder,
            PropertyInfo pi)
        {
            MethodBuilder getterWrapperBuilder = newTypeBuilder.DefineMethod(
                pi.GetGetMethod().Name,
                MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.Virtual
                | MethodAttributes.HideBySig | MethodAttributes.SpecialName,
                CallingConventions.Standard,
                pi.PropertyType,
                Type.EmptyTypes);

            ILGenerator getterIL = getterWrapperBuilder.GetILGenerator();

            // Storing the call result in the local and branching to the label that directly
            // follows has the same effect as returning the result directly.
            getterIL.DeclareLocal(pi.PropertyType);
            var endLabel = getterIL.DefineLabel();

            getterIL.Emit(OpCodes.Ldarg_0);
            getterIL.Emit(OpCodes.Ldstr, pi.Name);

            // Closed over the property type, so an int property "Age" calls
            // GetManagedValue<int>("Age"), which stores and returns 0 until the property is set.
            var generic = typeof(AutoBindingObject).GetMethod(
                "GetManagedValue",
                    BindingFlags.Instance | BindingFlags.NonPublic, null, new Type[] { typeof(string) }, null);
            getterIL.Emit(OpCodes.Callvirt, generic.MakeGenericMethod(pi.PropertyType));
            getterIL.Emit(OpCodes.Stloc_0);
            getterIL.Emit(OpCodes.Br_S, endLabel);

            getterIL.MarkLabel(endLabel);
            getterIL.Emit(OpCodes.Ldloc_0);
            getterIL.Emit(OpCodes.Ret);
        }

        /// <summary>
        /// Emits an override whose body is SetManagedValue&lt;P&gt;(name, value).
        /// </summary>
        private static void WrapSetter(TypeBuilder newTypeBuilder,
            PropertyInfo pi)
        {
            MethodBuilder setterWrapperBuilder = newTypeBuilder.DefineMethod(
                pi.GetSetMethod(true).Name,
                MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.Virtual
                | MethodAttributes.HideBySig | MethodAttributes.SpecialName,
                CallingConventions.Standard,
                typeof(void),
                new Type[] { pi.PropertyType });

            setterWrapperBuilder.DefineParameter(1, ParameterAttributes.None, "value");

            ILGenerator setterIL = setterWrapperBuilder.GetILGenerator();
            setterIL.Emit(OpCodes.Ldarg_0);
            setterIL.Emit(OpCodes.Ldstr, pi.Name);
            setterIL.Emit(OpCodes.Ldarg_1);
            // The method is matched by its ToString text because GetMethod cannot express the open
            // type parameter T; if that text stops matching, First throws
            // InvalidOperationException.
            var generic = typeof(AutoBindingObject).GetMethods(
                BindingFlags.Instance | BindingFlags.NonPublic).Where(mi => mi.ToString() == "Boolean SetManagedValue[T](System.String, T)").First();
            setterIL.Emit(OpCodes.Callvirt, generic.MakeGenericMethod(pi.PropertyType));
            // The void setter must leave an empty stack, so the bool result of SetManagedValue is
            // discarded.
            setterIL.Emit(OpCodes.Pop);
            setterIL.Emit(OpCodes.Ret);
        }

        /// <summary>
        /// Mirrors each public constructor with the same parameter types and names, with a body
        /// that passes every argument on to the base constructor.
        /// </summary>
        private static void BuildConstructors(Type typeToWrap, TypeBuilder newTypeBuilder)
        {
            foreach (var constructor in typeToWrap.GetConstructors())
            {
                Type[] argumentTypes = constructor.GetParameters().Select(pi => pi.ParameterType).ToArray();
                string[] argumentNames = constructor.GetParameters().Select(pi => pi.Name).ToArray();

                ConstructorBuilder constructorBuilder = newTypeBuilder.DefineConstructor(
                    MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.HideBySig,
                    CallingConventions.Standard,
                    argumentTypes
                    );

                for (int i = 0; i != argumentTypes.Length; ++i)
                {
                    constructorBuilder.DefineParameter(i + 1, ParameterAttributes.None, argumentNames[i]);
                }

                {
                    ILGenerator cIL = constructorBuilder.GetILGenerator();
                    cIL.Emit(OpCodes.Ldarg_0);
                    // For a (string, int, int, bool) constructor this emits Ldarg_1, Ldarg_2,
                    // Ldarg_3 and then Ldarg_S 4; the byte operand limits indexes to 255.
                    for (int i = 0; i < argumentTypes.Length; ++i)
                    {
                        if (i == 0)
                        {
                            cIL.Emit(OpCodes.Ldarg_1);
                        }
                        else if (i == 1)
                        {
                            cIL.Emit(OpCodes.Ldarg_2);
                        }
                        else if (i == 2)
                        {
                            cIL.Emit(OpCodes.Ldarg_3);
                        }
                        else
                        {
                            cIL.Emit(OpCodes.Ldarg_S, (byte)(i + 1));
                        }
                    }
                    cIL.Emit(OpCodes.Call, constructor);
                    cIL.Emit(OpCodes.Ret);
                }
            }
        }

        /// <summary>
        /// One run-only dynamic assembly and module, created when the class initializes, holds
        /// every proxy type for as long as it lives.
        /// </summary>
        static readonly ModuleBuilder _moduleBuilder
            = AppDomain.CurrentDomain.DefineDynamicAssembly(
                new AssemblyName("DynamicProxyAssembly"), AssemblyBuilderAccess.Run)
            .DefineDynamicModule("DynamicProxyModule");
        /// <summary>
        /// Maps each wrapped type to its proxy and is read and written only under _typeWrapperLock.
        /// </summary>
        static readonly Dictionary<Type, Type> _typeWrapperCache = new Dictionary<Type, Type>();
        static readonly object _typeWrapperLock = new object();
    }
}
