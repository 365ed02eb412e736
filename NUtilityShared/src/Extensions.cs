/*
 * Turns a constructor into a compiled delegate that creates instances.
 */
using System.Linq.Expressions;
using System.Reflection;

namespace NUtility.Shared {
  public static class Extensions {
    public static ObjectActivator<T> GetActivator<T>(this ConstructorInfo ctor) {
      // Expression.New with no arguments needs a parameterless constructor.
      var expNew = Expression.New(ctor);
      var lambdaExp = Expression.Lambda(typeof(ObjectActivator<T>), expNew);
      return (ObjectActivator<T>) lambdaExp.Compile();
    }
  }
}
