// Part of the devenv stand-in: one RealProxy that answers the members of a served interop
// interface (EnvDTE, VCProjectEngine, Shell.Interop) the package calls, by name.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

namespace DevenvHost
{
	public class ComProxy : RealProxy, IRemotingTypeInfo
	{
		private readonly Type type;
		private readonly Dictionary<string, Func<object[], object>> members;

		private ComProxy(Type type, Dictionary<string, Func<object[], object>> members) : base(type)
		{
			this.type = type;
			this.members = members;
		}

		/// <summary>An object of interface T whose members are the named functions (get_X for a property).</summary>
		public static T Create<T>(Dictionary<string, Func<object[], object>> members)
		{
			return (T)new ComProxy(typeof(T), members).GetTransparentProxy();
		}

		public override IMessage Invoke(IMessage msg)
		{
			IMethodCallMessage call = (IMethodCallMessage)msg;
			object[] args = call.Args;
			Func<object[], object> member;
			object ret;
			if (members.TryGetValue(call.MethodName, out member))
			{
				try
				{
					ret = member(args);
				}
				catch (Exception ex)
				{
					return new ReturnMessage(ex, call);
				}
			}
			else if (call.MethodName == "GetHashCode")
				ret = RuntimeHelpers.GetHashCode(this);
			else if (call.MethodName == "Equals")
				ret = args[0] != null && RemotingServices.IsTransparentProxy(args[0]) && RemotingServices.GetRealProxy(args[0]) == this;
			else if (call.MethodName == "ToString")
				ret = type.Name;
			else if (call.MethodName == "GetType")
				ret = type;
			else
				return new ReturnMessage(new NotImplementedException(type.Name + "." + call.MethodName + " is not served by this host"), call);
			return new ReturnMessage(ret, args, args.Length, call.LogicalCallContext, call);
		}

		public string TypeName
		{
			get { return type.AssemblyQualifiedName; }
			set { }
		}

		public bool CanCastTo(Type fromType, object o)
		{
			return fromType.IsAssignableFrom(type);
		}
	}
}
