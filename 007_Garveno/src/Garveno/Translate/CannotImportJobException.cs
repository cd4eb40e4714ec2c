/*
 * Exception with a fixed message reporting that importing a job failed.
 */
using System;

namespace Garveno.Translate
{
    public class CannotImportJobException:Exception
    {
        public CannotImportJobException():base("Import Job Failed!!!")
        {

        }
    }
}
