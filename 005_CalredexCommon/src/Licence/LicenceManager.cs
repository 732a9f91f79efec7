/*
 * Checks licence keys against an embedded public key through the validator library, and stores a
 * valid key as lic.dat in the app-data folder. SaveLicence refuses any key that does not validate,
 * while GetLicenceData re-reads and re-validates the stored file on every call. Validation splits
 * the validator's returned text on '|', requires the app number to match, and treats the key as
 * expired after its until date unless the type is Perpetual.
 */
using System.IO;
using Calredex.LicenceValidator;

namespace Calredex.Common.Licence
{
    public class LicenceManager
    {
        /// <summary>
        /// This PEM public key is passed unchanged to the validator on every check.
        /// </summary>
        private string _publicKey = @"-----BEGIN PUBLIC KEY-----
        MIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEA6GhDhXJjo+W2Amz3CFuO
        dFsQPM06MtA+T2yTEySPillYLs+jBTQblGdMSo5P5aEtzCoBTJb5FTOcVAiztPBt
        3n65JWK8eLOwMCsRBUlbzZ3zqrkSLkFPvMheldp347muU95bdOjagfpxFEObNu/4
        tyOnzME3eyB7EiyDoSen3vSVU93Jmx+Czrkh/pFCtsnkrPOowHs/jZzPqwmhE4Wz
        piLDwp8itafCEg2zmEnmgjoGcwR3pk4u+Ay2A0UknK5JYDP+D+B1ImK30+1NF0bt
        i5T4fmNwhDMlfNZAmQHyQ1GW8BUnG8RWXmmU/BbRwcK+VvuKTH+SVMAUS7ofrnmK
        owIDAQAB
        -----END PUBLIC KEY-----
        ";

        /// <summary>
        /// Throws for every result other than Valid, expired keys included, and writes nothing in
        /// that case.
        /// </summary>
        public void SaveLicence(string key, string appNo, string appDataFolderPath)
        {
            var licenceData = DoValidate(key, appNo);
            if (licenceData.LicenceResult != LicenceResult.Valid)
            {
                throw new Exception("Invalid key.");
            }

            if (!Directory.Exists(appDataFolderPath))
            {
                Directory.CreateDirectory(appDataFolderPath);
            }

            string filePath = Path.Combine(appDataFolderPath, "lic.dat");
            // The original key text is stored rather than the parsed fields, so each later read
            // validates it afresh.
            File.WriteAllText(filePath, licenceData.LicenceKey);
            File.SetAttributes(filePath, FileAttributes.Hidden);
        }

        private LicenceData DoValidate(string fileContent, string appNo)
        {
            LicenceValidator.LicenceValidator validator = new LicenceValidator.LicenceValidator();
            try
            {
                var result = validator.Validate(fileContent, _publicKey);
                // An empty result is treated as invalid, and a LicenceInvalidException from the
                // validator also becomes Invalid below.
                if (string.IsNullOrEmpty(result))
                {
                    return new LicenceData()
                    {
                        LicenceResult = LicenceResult.Invalid,
                    };
                }

                // until|app_no|user_name|email|type

                string[] codes = result.Split('|');
                if (codes.Length < 3)
                {
                    return new LicenceData()
                    {
                        LicenceResult = LicenceResult.Invalid,
                    };
                }

                string until = codes[0];
                string valid_appno = codes[1];
                string username = codes[2];

                string type = codes[4];

                // The app number must match exactly, case included.
                if (valid_appno != appNo)
                {
                    return new LicenceData() { LicenceResult = LicenceResult.Invalid };
                }

                // Starts as Invalid so that the result becomes Valid only after every check
                // passes.
                LicenceData licenceData = new LicenceData()
                {
                    ExpireDate = DateTime.Now,
                    LicenceKey = fileContent,
                    LicenceResult = LicenceResult.Invalid,
                    UserName = username,
                    LicenceType = type
                };

                // An until field not in yyyyMMdd form throws FormatException, which is not caught
                // here.
                var licExpireDate = DateTime.ParseExact(until, "yyyyMMdd", null);

                if (type != "Perpetual")
                {
                    // The parsed date is midnight at the start of its day, so any time on the
                    // until day itself already counts as expired.
                    if (DateTime.Now > licExpireDate)
                    {
                        licenceData.ExpireDate = licExpireDate;
                        licenceData.LicenceResult = LicenceResult.Expired;
                        return licenceData;
                    }
                }

                // Perpetual keys still carry the parsed until date as their ExpireDate.
                licenceData.ExpireDate = licExpireDate;
                licenceData.LicenceResult = LicenceResult.Valid;
                return licenceData;
            }
            catch (LicenceInvalidException)
            {
                return new LicenceData()
                {
                    LicenceResult = LicenceResult.Invalid,
                };
            }
        }

        public LicenceData GetLicenceData(string appNo, string appDataFolderPath)
        {
            string filePath = Path.Combine(appDataFolderPath, "lic.dat");
            // A missing file gives NoKey without calling the validator.
            if (!File.Exists(filePath))
            {
                return new LicenceData()
                {
                    LicenceResult = LicenceResult.NoKey,
                };
            }

            var fileContent = File.ReadAllText(filePath);

            return DoValidate(fileContent, appNo);
        }
    }
}
