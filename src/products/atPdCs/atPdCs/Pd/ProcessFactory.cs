/*
 * Maps a client kind string to a Process: Phone yields PhoneProcess, while PC and any other value,
 * null included, yield PcProcess.
 */
namespace prileVex.Pd
{
    class ProcessFactory
    {

        public static Process CreateInstance(string pdClient)
        {
            Process process = null;

            switch (pdClient)
            {
                case ("PC"):
                    process = new PcProcess();
                    break;

                case ("Phone"):
                    process = new PhoneProcess();
                    break;

                default:
                    process = new PcProcess();

                    break;
            }




            return process;




        }



    }
}
