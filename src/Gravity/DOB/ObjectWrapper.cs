namespace Gravity.DOB
{
    /// <summary>
    /// Boxes an argument of an admin call.
    /// </summary>
    public class ObjectWrapper
    {
        public object obj;
    }
}
