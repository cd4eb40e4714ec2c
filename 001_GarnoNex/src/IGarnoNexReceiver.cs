/*
 * Contract for turning one platform event into a HandleResult.
 */
using com.garnonex.model;
using com.garnonex.model.Event;
using com.garnonex.model.Event.platform;
using com.garnonex.util;

namespace GarnoNex
{
	public interface IGarnoNexReceiver
	{
		HandleResult ReceiveEvent(IEvent cttEvent);
	}
}
