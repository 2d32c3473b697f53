/*
 * Builds LINQ predicates as expression trees step by step: start from True and chain And, or start
 * from False and chain Or. Each combine wraps the second lambda in an Invoke on the first lambda's
 * parameters, so the result stays a one-parameter lambda. For example, False<T>().Or(a).Or(b)
 * becomes false || a(x) || b(x).
 */
using System.Linq.Expressions;

namespace Obbezo.WM.Models.Classes;

public static class PredicateBuilder
{
   public static Expression<Func<T, Boolean>> True<T>() { return f => true; }
   public static Expression<Func<T, Boolean>> False<T>() { return f => false; }

   public static Expression<Func<T, Boolean>> Or<T>(
      this Expression<Func<T, Boolean>> expr1,
      Expression<Func<T, Boolean>> expr2)
   {
      var invokedExpr = Expression.Invoke(expr2, expr1.Parameters.Cast<Expression>());
      return Expression.Lambda<Func<T, Boolean>>
      (Expression.OrElse(expr1.Body, invokedExpr), expr1.Parameters);
   }

   public static Expression<Func<T, Boolean>> And<T>(
      this Expression<Func<T, Boolean>> expr1,
      Expression<Func<T, Boolean>> expr2)
   {
      var invokedExpr = Expression.Invoke(expr2, expr1.Parameters.Cast<Expression>());
      return Expression.Lambda<Func<T, Boolean>>
      (Expression.AndAlso(expr1.Body, invokedExpr), expr1.Parameters);
   }
}
