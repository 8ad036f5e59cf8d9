using System;

namespace DorveRex.Core
{
    /// <summary>
    /// Залогиненный пользователь
    /// </summary>
    public class UserLogin
    {
        /// <summary>
        /// Идентификатор отображаемого профиля на экране. Если ни одного нет, то возвращаем null
        /// </summary>
        public Guid? DisplayProfileId { get; set; }
        /// <summary>
        /// Id устройства или инстанции приложения, если null то не отображаем
        /// </summary>
        public string DeviceUserId { get; set; }
        /// <summary>
        /// Id Пользователя
        /// </summary>
        public Guid UserId { get; set; }
        /// <summary>
        /// Id Организации
        /// </summary>
        public Guid? OrganizationId { get; set; }
        /// <summary>
        /// Email
        /// </summary>
        public string Email { get; set; }
        /// <summary>
        /// Отображаемое имя пользователя в списке входа (берем login или email)
        /// </summary>
        public string UserIdentityName { get; set; }
        /// <summary>
        /// Отображаемое имя текущей организации
        /// </summary>
        public string OrganizationName { get; set; }
        /// <summary>
        /// Является ли это пользователем от Организации или от дистрибьютора
        /// </summary>
        public bool OrganizationUser { get; set; }
        /// <summary>
        /// Видео Аккаунт пользователя
        /// </summary>
        public string VideoAccount { get; set; }
        /// <summary>
        /// Видео Пароль
        /// </summary>
        public string VideoPassword { get; set; }
        /// <summary>
        /// Токен авторизации
        /// </summary>
        public string AuthorizationAccessToken { get; set; }
        /// <summary>
        /// Окончание срока окончания авторизации приложения
        /// Этот параметр используется только для локального статуса доллигосрочной авторизации. 
        /// </summary>
        public DateTime AuthorizationAccessTokenExpiration { get; set; }
        /// <summary>
        /// Токен для обновления авторизации
        /// </summary>
        public string RefreshAccessToken { get; set; }

        /// <summary>
        /// Is this an external user
        /// </summary>
        public bool ExternalUser { get; set; }

        /// <summary>
        /// Token для регистрации пуш нотификации (Firebase or Apple push registration)
        /// Register to receive notifications
        /// </summary>
        public string PNRegistration { get; set; }

        /// <summary>
        /// Voip push notification registration token (Apple IOS push registration)
        /// </summary>
        public string VOIPPNRegistration { get; set; }
        /// <summary>
        /// Язык приложения
        /// </summary>
        public string Language { get; set; }

        /// <summary>
        /// Только защищенные устройства (PIN). Если данный параметр установлен в false
        /// </summary>
        public bool OnlySecureDeviceAllowed { get; set; }

        /// <summary>
        /// Аутентификация по PIN код разрешена до даты. Если не установлен, то используется PIN до тех пор пока не будет установлен полный вход в Карусель
        /// </summary>
        public DateTime? PinExpiresUtc { get; set; }

        /// <summary>
        /// Extended login session
        /// </summary>
        public bool ExtendedLoginSession { get; set; }

        /// <summary>
        /// Страна пользователя в настоящий момент если была убрана
        /// </summary>
        public string CountryCode { get; set; }

        /// <summary>
        /// Отображаемое имя для экрана
        /// </summary>
        public string DisplayName { get; set; }
    }
}
