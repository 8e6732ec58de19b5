// Stand-ins for namespaces of the game that the files import and use nothing from.
namespace TorviNex.Logger { }
namespace TorviNex.NetworkStatus { }
namespace com.torvinex.model { }
namespace com.torvinex.secure { }
