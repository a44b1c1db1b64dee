namespace Talnelio.Common.SP2013OnlineHandler
{
}
