using System.Collections.Generic;

namespace Win7LogonBackgroundChanger
{
    /// <summary>
    /// The work of one loader thread: the picture tiles waiting for their bitmap. Each thread
    /// gets its own, so a thread that is being aborted takes nothing from the next one.
    /// </summary>
    public class ThreadControl
    {
        public Queue<Thumbnail> pending = new Queue<Thumbnail>();
    }
}
