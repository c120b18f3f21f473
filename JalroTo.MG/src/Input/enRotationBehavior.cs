namespace JalroTo.MG.Input
{
    /// <summary>
    /// How touch input turns the wheel: by following the finger, or in wheel style.
    /// </summary>
    enum enRotationBehavior
    {
        FOLLOW_FINGER = 0,   //следить за пальцем
        WHEEL_STILE = 1,     //стилем съезда
    }
}
