using System.Linq;
#if WINRT
using System.Reflection;
#else
#endif

namespace System.Reflection
{
    public static class CustomAttributeExtensions
    {
        public static T GetCustomAttribute<T>(MemberInfo memberInfo, bool inherit) {
            return (T)memberInfo.GetCustomAttributes(typeof(T), inherit).FirstOrDefault();
        }

    }
}
