/*
 * Uses reflection to reach the non-public generic Collection nested in CodeEmitter, and checks
 * that an insert past its count throws and leaves the items as they were.
 */
using System;
using System.Reflection;
using Xunit;

public class CodeEmitterTests
{
    [Fact]
    public void CollectionInsertPastCountThrowsAndKeepsItems()
    {
        Type type = typeof(CodeEmitter).GetNestedType("Collection`1", BindingFlags.NonPublic).MakeGenericType(typeof(int));
        object list = Activator.CreateInstance(type, true);
        // The backing array is set by hand to four slots, room for both inserts with index 3 still
        // inside it.
        type.GetField("items", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(list, new int[4]);
        MethodInfo insert = type.GetMethod("Insert");
        insert.Invoke(list, new object[] { 0, 1 });
        insert.Invoke(list, new object[] { 1, 2 });

        // Invoke wraps the method's own exception in TargetInvocationException, so the real one is
        // checked as the inner exception.
        var error = Assert.Throws<TargetInvocationException>(() => insert.Invoke(list, new object[] { 3, 9 }));

        Assert.IsType<IndexOutOfRangeException>(error.InnerException);
        Assert.Equal(2, type.GetMethod("GetCount").Invoke(list, null));
    }
}
