// Stand-in for Mono.Android: reads JNI signatures and calls the managed stand-ins they name.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace Java.Interop
{
    internal static class JniCall
    {
        /// <summary>
        /// "GetLegacyToken.(I)Ljava/lang/String;" gives the name and the signature.
        /// </summary>
        public static void Split(string encodedMember, out string name, out string signature)
        {
            var dot = encodedMember.IndexOf('.');
            name = dot < 0 ? encodedMember : encodedMember.Substring(0, dot);
            signature = dot < 0 ? "()V" : encodedMember.Substring(dot + 1);
        }

        /// <summary>
        /// The parameter descriptors of a signature: "(ILjava/lang/String;[B)V" gives I,
        /// Ljava/lang/String; and [B.
        /// </summary>
        public static List<string> ParameterTypes(string signature)
        {
            var result = new List<string>();
            var i = signature.IndexOf('(') + 1;
            while (i > 0 && i < signature.Length && signature[i] != ')')
            {
                var start = i;
                while (signature[i] == '[')
                {
                    i++;
                }

                if (signature[i] == 'L')
                {
                    i = signature.IndexOf(';', i);
                }

                i++;
                result.Add(signature.Substring(start, i - start));
            }

            return result;
        }

        public static unsafe object[] ReadArguments(string signature, JniArgumentValue* parameters)
        {
            var types = ParameterTypes(signature);
            var args = new object[types.Count];
            for (var i = 0; i < types.Count; i++)
            {
                var value = parameters[i];
                // Float ('F') and double ('D') arguments fall to the default case and throw here,
                // though JNI passes both.
                switch (types[i][0])
                {
                    case 'Z':
                        args[i] = value.Int32 != 0;
                        break;
                    case 'B':
                    case 'C':
                    case 'S':
                    case 'I':
                        args[i] = value.Int32;
                        break;
                    case 'J':
                        args[i] = value.Int64;
                        break;
                    case 'L':
                    case '[':
                        args[i] = JavaHeap.Get(value.Reference);
                        break;
                    default:
                        throw new NotSupportedException($"JNI argument type {types[i]}");
                }
            }

            return args;
        }

        public static object Construct(Type type, object[] args)
        {
            // The constructor or method is picked by the runtime types of the arguments alone, the
            // first one in reflection order that fits, not by the JNI signature.
            var constructor = type.GetConstructors().FirstOrDefault(c => Accepts(c.GetParameters(), args));
            if (constructor == null)
            {
                throw new Java.Lang.NoSuchMethodError($"{type.FullName}.<init> with {args.Length} argument(s)");
            }

            return Call(() => constructor.Invoke(args));
        }

        public static object InvokeMethod(object target, string name, object[] args)
        {
            var method = target.GetType()
                .GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(m => m.Name == name && Accepts(m.GetParameters(), args));
            if (method == null)
            {
                throw new Java.Lang.NoSuchMethodError($"{target.GetType().FullName}.{name} with {args.Length} argument(s)");
            }

            return Call(() => method.Invoke(target, args));
        }

        static bool Accepts(ParameterInfo[] parameters, object[] args)
        {
            if (parameters.Length != args.Length)
            {
                return false;
            }

            for (var i = 0; i < args.Length; i++)
            {
                var type = parameters[i].ParameterType;
                if (args[i] == null ? type.IsValueType : !type.IsInstanceOfType(args[i]))
                {
                    return false;
                }
            }

            return true;
        }

        static object Call(Func<object> call)
        {
            try
            {
                return call();
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }
    }
}
