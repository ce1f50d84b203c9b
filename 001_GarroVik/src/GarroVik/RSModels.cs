namespace GarroVik
{
}
