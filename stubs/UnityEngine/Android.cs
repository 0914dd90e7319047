// Stand-in for the Unity engine: the Java bridge of Android players. The platform here is not Android, so there is no Java VM:
// creating a Java object or calling into one throws NotSupportedException. These types exist so that the Android-only code compiles.
using System;

namespace UnityEngine
{
	public delegate void AndroidJavaRunnable();

	public class AndroidJavaObject : IDisposable
	{
		internal static NotSupportedException NoJava() { return new NotSupportedException("There is no Java VM: the platform is not Android."); }
		public AndroidJavaObject(string className, params object[] args) { throw NoJava(); }
		internal AndroidJavaObject() { }
		public void Call(string methodName, params object[] args) { throw NoJava(); }
		public ReturnType Call<ReturnType>(string methodName, params object[] args) { throw NoJava(); }
		public void CallStatic(string methodName, params object[] args) { throw NoJava(); }
		public ReturnType CallStatic<ReturnType>(string methodName, params object[] args) { throw NoJava(); }
		public FieldType Get<FieldType>(string fieldName) { throw NoJava(); }
		public void Set<FieldType>(string fieldName, FieldType val) { throw NoJava(); }
		public FieldType GetStatic<FieldType>(string fieldName) { throw NoJava(); }
		public void SetStatic<FieldType>(string fieldName, FieldType val) { throw NoJava(); }
		public IntPtr GetRawObject() { return IntPtr.Zero; }
		public IntPtr GetRawClass() { return IntPtr.Zero; }
		public void Dispose() { }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) { throw NoJava(); }
	}

	public class AndroidJavaProxy
	{
		public readonly AndroidJavaClass javaInterface;
		public AndroidJavaProxy(string javaInterface) { }
		public AndroidJavaProxy(AndroidJavaClass javaInterface) { this.javaInterface = javaInterface; }
		public virtual AndroidJavaObject Invoke(string methodName, object[] args) { throw AndroidJavaObject.NoJava(); }
		public virtual AndroidJavaObject Invoke(string methodName, AndroidJavaObject[] javaArgs) { throw AndroidJavaObject.NoJava(); }
	}
}
