/*
 * Exception with a fixed message that begins with an HTML line break.
 */
using System;

namespace Garveno.Translate
{
    public class ProjectNotExistExcepiton : Exception
    {
        public ProjectNotExistExcepiton() : base("<br/>This project does not exist.") { }
    }
}
