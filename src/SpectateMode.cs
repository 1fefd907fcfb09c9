/*
 * Spectating modes selectable through the StartMode config dropdown.
 */
namespace BasedSpectate;

internal enum SpectateMode
{
    Vanilla,
    Freecam,
    FirstPerson
}
