/*
 * Declares a delegate that receives all its arguments as one object array.
 */
namespace solritec.@async
{
public delegate void AsynExDel(object[] args);
}
