using AOLUtils;

namespace AOLEngineDLL
{
	public partial class EngineDLLAppContent : ClientAppContent
	{
	}
}
