/*
 * Carries the exception from a failed load to the view through the view models' Error events.
 */
using System;

namespace RenveVan.ViewModels
{    

    public class ErrorEventArgs: EventArgs
    {
        public Exception Exception { get; set; }
	    
        public ErrorEventArgs(Exception exception)
        {
            Exception = exception;
        }
    }
}
