/*
 * Reads the member name from a lambda whose body is a member access, so () => x.Name gives "Name";
 * a null expression gives null.
 */
namespace System.Linq.Expressions
{
   public static class ExpressionExtensions
   {
      public static string GetPropertyName<T>(this Expression<Func<T>> exp)
      {
         if (exp == null)
            return null;

         return ((MemberExpression) exp.Body).Member.Name;
      }

      public static string GetPropertyName<TObject, TResult>(Expression<Func<TObject, TResult>> exp)
      {
         if (exp == null)
            return null;

         return ((MemberExpression)exp.Body).Member.Name;
      }

      public static string GetPropertyName<TObject>(Expression<Func<TObject, object>> exp)
      {
         if (exp == null)
            return null;

         // With an object result, a value-type member is wrapped in a conversion node, so the
         // member access is that node's operand.
         if (exp.Body is UnaryExpression)
            return ((MemberExpression) ((UnaryExpression) exp.Body).Operand).Member.Name;

         return ((MemberExpression) exp.Body).Member.Name;
      }
   }
}
