// Namespaces that ActivityBase.cs (draterel.template) and ActivityAdmin.cs (draterel.locale) import;
// nothing they use lives in them.
namespace draterel.template { }
namespace draterel.locale { }
