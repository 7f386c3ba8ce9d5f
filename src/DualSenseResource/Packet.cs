namespace DualSenseResource
{
    /// <summary>
    /// One datagram from a companion program: the trigger instructions it carries, in order.
    /// </summary>
    public class Packet
    {
        public Instruction[] instructions;
    }

    /// <summary>
    /// An instruction's type and its parameters, which may be numbers, strings or booleans.
    /// </summary>
    public class Instruction
    {
        public int type;
        public object[] parameters;
    }
}
