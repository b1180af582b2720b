namespace MelmeTro
{
}
