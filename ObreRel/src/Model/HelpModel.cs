namespace ObreRel.Model
{
    /// <summary>
    /// Small request bodies built in code.
    /// </summary>
    public class HelpModel
    {
        /// <summary>
        /// Three values sent together; the property names are the JSON keys.
        /// </summary>
        public class be<T1, T2, T3>
        {
            public T1 Item1 { get; set; }
            public T2 Item2 { get; set; }
            public T3 Item3 { get; set; }

            public be(T1 item1, T2 item2, T3 item3)
            {
                Item1 = item1;
                Item2 = item2;
                Item3 = item3;
            }
        }
    }

    public class Message
    {
    }
}
