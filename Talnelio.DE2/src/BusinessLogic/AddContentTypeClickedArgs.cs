/*
 * Event arguments that carry no data; raising the event is the whole signal.
 */
using System;

namespace Talnelio.DE2.BusinessLogic
{
    public class AddContentTypeClickedArgs : EventArgs
    {

    }
}
