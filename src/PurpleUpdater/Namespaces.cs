// Imported by the view models; nothing in them is used yet.
namespace PurpleUpdater.Commands
{
}

namespace PurpleUpdater.Data.Json
{
}

namespace PurpleUpdater.Data.Native
{
}
