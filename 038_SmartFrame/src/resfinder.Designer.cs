internal class resfinder
{
}
