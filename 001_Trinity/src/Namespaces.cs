// Namespaces that files import but take nothing from (the code they use is global).
namespace PlatformModel { }
namespace GameEventManagerApi { }
namespace NetworkLobby.Messages { }
namespace PlatformSpecificUtils { }
namespace PlayerStatEnums { }
namespace JavaScriptMessageBoxes { }
namespace Lobby { }
namespace HostSerializer { }
namespace _root.Code.Scripts.Utils { }
