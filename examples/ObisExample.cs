using System;

namespace DRATEVEX.Examples
{
    public static class ObisExample
    {
        public static int Run(string[] args)
        {
            return 0;
        }
    }
}
