// Stand-in for the commercial DevComponents instrumentation controls: the form's files import
// this namespace and use nothing from it, so it stays empty. It is compiled into the program,
// because a namespace without types does not cross an assembly reference.
namespace DevComponents.Instrumentation
{
}
