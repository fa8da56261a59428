namespace SELVEREN.Common.Licensing
{
    public interface IRegistrationProvider
    {
        string GetRegistrationNumber();        
        /// <summary>
        /// The registration number is passed explicitly, so an unlock code is checked against that
        /// number.
        /// </summary>
        bool IsUnlockCodeValid(string registrationNumber, string unlockCode);
    }
}
