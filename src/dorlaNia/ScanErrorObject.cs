namespace dorlaNia
{
    using System;

    [Obsolete]
    public class ScanErrorObject
    {
        /// <summary>
        /// Equality compares ErrorCode only. ErrorMsg and Exception are ignored, so two objects
        /// with different messages but the same code are equal.
        /// </summary>
        public static bool operator ==(ScanErrorObject s1, ScanErrorObject s2)
        {
            if (ReferenceEquals(s1, s2))
            {
                return true;
            }
            // Only one side is null at this point, because two nulls already returned true above.
            if (ReferenceEquals(s1, null) || ReferenceEquals(s2, null))
            {
                return false;
            }
            return s1.ErrorCode == s2.ErrorCode;
        }

        public static bool operator !=(ScanErrorObject s1, ScanErrorObject s2)
        {
            return !(s1 == s2);
        }

        /// <summary>
        /// Returning the code keeps the hash consistent with Equals and ==, which also compare only
        /// the code.
        /// </summary>
        public override int GetHashCode()
        {
            return ErrorCode;
        }

        public override bool Equals(object obj)
        {
            // The is-test is false for null, so Equals(null) returns false.
            if(!(obj is ScanErrorObject))
            {
                return false;
            }

            return (obj as ScanErrorObject).ErrorCode == ErrorCode;
        }

        public ScanErrorObject() 
        { 
        }

        public ScanErrorObject(int errorCode)
        {
            ErrorCode = errorCode;
        }

        public ScanErrorObject(ScanErrors errorCode)
        { 
            ErrorCode = (int)errorCode;
            // ErrorMsg becomes the enum member name. The int constructor leaves ErrorMsg null.
            ErrorMsg = errorCode.ToString();
        }

        /// <summary>
        /// The ScanError object OK 
        /// </summary>
        public static readonly ScanErrorObject Ok = new ScanErrorObject(ScanErrors.None);


        /// <summary>
        /// The numeric value of the error will return the enumeration value <see cref="ScanErrors"/>
        /// </summary>
        public int ErrorCode
        {
            get;
            set;
        }

        /// <summary>
        /// This message could explain correctly the reason for the error. This message could be shown 
        /// in the application
        /// </summary>
        public string ErrorMsg
        {
            get;
            set;
        }

        /// <summary>
        /// If the error was thrown as exception, the exception will be here, otherwise null
        /// </summary>
        public Exception Exception
        {
            get;
            set;
        }
    }

}
