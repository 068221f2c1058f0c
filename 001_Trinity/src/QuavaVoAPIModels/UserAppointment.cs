// The game's web API data model: a timed job of the user (for example a tech combine).
using System;

namespace QuavaVoAPIModels
{
    public class UserAppointment
    {
        public long UserAppointmentID;
        public int AppointmentID;
        public int ExtraOptionID;
        public double FinishDuration;
        public DateTime FinishTime;
    }
}
