namespace MVVM.Messaging
{
}
