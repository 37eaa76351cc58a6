// Stand-in backend: accounts, companies, profile, subscription, team and performance endpoints.
namespace ObreRelServer
{
    public static partial class Api
    {
        static void AccountRoutes()
        {
            Route("api/Company/Login", Login, true);
            Route("api/Company/CreateCompany", CreateCompany, true);
            Route("api/Stuff/AddStuffMemeber", AddStaffMember, true);
            Route("api/Stuff/ForgetPassword", ForgetPassword, true);
            Route("api/Company/GetCompanyRegisterSettings", r => Reply.Ok(RegisterSettings()), true);
            Route("api/Company/Activation", Activation);
            Route("api/Stuff/ResendActivationToStuff", ResendActivation);
            Route("api/Company/ChangePassword", ChangePassword);
            Route("api/Company/ChangePhoneNumber", ChangePhoneNumber);
            Route("api/Company/GetProfile", r => Reply.Ok(new[] { ProfileOf(r.S, r.User) }));
            Route("api/Company/EditProfile", EditProfile);
            Route("api/Company/EditCompanyProfile", EditCompanyProfile);
            Route("api/order/GetOrderStateForOwner", OrderState);
            Route("api/AddRequest", AddRequest);
            Route("api/Company/GetTeamMemebr", r => Reply.Ok(r.S.CompanyUsers(r.User).Where(u => u.Id != r.User.Id).Select(u => ContactRow(r.S, u, null, null)).ToList()));
            Route("api/Company/ADDTeamMemebr", AddTeamMember);
            Route("api/Company/RemoveTeamMemebr", RemoveTeamMember);
            Route("api/Stuff/DashBoard", r => Reply.Ok(TeamOf(r.S, r.User).Select(u => ContactRow(r.S, u, null, null)).ToList()));
            Route("api/Stuff/DashBoardForStAff", r => Reply.Ok(TeamOf(r.S, r.User).Select(u => ContactRow(r.S, u, r.Date("from") ?? DateTime.MinValue, r.Date("to") ?? DateTime.MaxValue)).ToList()));
            Route("api/Stuff/DashBoardForCurUser", r => Reply.Ok(new[] { ContactRow(r.S, r.User, DateTime.MinValue, DateTime.MaxValue) }));
            Route("api/Company/SendReport", SendReport);
        }

        static Reply Login(Req r)
        {
            var phone = r.Str("MobileNumber", "userPhoneNumber", "key", "UserName", "PhoneNumber", "phone");
            var pass = r.Str("Password", "userPassword", "pass");
            var u = r.S.Users.FirstOrDefault(x => x.Phone == phone);
            if (u == null) return Reply.Fail("This phone number is not registered", "رقم الهاتف غير مسجل");
            if (u.Password != pass) return Reply.Fail("Wrong password", "كلمة المرور غير صحيحة");
            // "key" is the phone in one of the app's login bodies and the device key (beside userPhoneNumber) in another.
            var device = r.Has("userPhoneNumber") ? r.Str("Key") : r.Str("MobileKey");
            if (!string.IsNullOrEmpty(device)) u.MobileKey = device;
            if (r.IntN("MobileType", "Type") is int mt) u.MobileType = mt;
            u.Token = r.S.NewToken();
            Console.WriteLine($"[login] {u.Phone} (account {u.Id})");
            return Reply.Ok(ProfileOf(r.S, u), "Logged in successfully", "تم تسجيل الدخول بنجاح");
        }

        static User NewUser(Req r, Company c, string phone, string pass, int type)
        {
            var u = new User
            {
                Id = r.S.NextId(), CompanyId = c.Id, Phone = phone, Password = pass, AccountType = type,
                ActivationCode = r.S.NewCode(4), MemberCode = r.S.NewCode(6), LastAction = Now(),
            };
            r.S.Users.Add(u);
            Store.Sms(u.Phone, "ObreRel activation code: " + u.ActivationCode);
            return u;
        }

        static Reply CreateCompany(Req r)
        {
            var phone = r.Str("UserName");
            if (string.IsNullOrWhiteSpace(phone) || string.IsNullOrEmpty(r.Str("Password")))
                return Reply.Fail("Phone number and password are required", "رقم الهاتف وكلمة المرور مطلوبان");
            if (r.S.Users.Any(u => u.Phone == phone)) return Reply.Fail("This phone number is already registered", "رقم الهاتف مسجل من قبل");
            var c = new Company
            {
                Id = r.S.NextId(), ArName = r.Str("ArName"), EnName = r.Str("EnName"), CategoryId = r.Int("CategoryID"),
                CountryId = r.Int("CountryID"), NumberOfEmployee = r.Int("NumberOfEmployeesID"), PackageID = r.Int("PackageID"),
                HREmail = r.Str("HRMail"), Email = r.Str("Email"), IsAutomatedDailyReport = r.Bool("IsAutomatedDailyReport") ?? false,
                Code = r.S.NewCode(6), StartDate = Now(),
            };
            r.S.Companies.Add(c);
            var u = NewUser(r, c, phone, r.Str("Password"), 1);
            u.Name = r.Str("OwnerName"); u.ArName = u.Name; u.Email = r.Str("Email");
            c.OwnerId = u.Id; u.ManagerId = 0;
            if (FromBase64(r.Str("LogoByte64")) is byte[] logo) c.LogoPath = Keep(r.S, "Logos", $"/{c.Id}.jpg", logo);
            if (FromBase64(r.Str("OwnerPictureByte64")) is byte[] pic) u.PicPath = Keep(r.S, "ProfilePictures", $"/{u.Id}.jpg", pic);
            Console.WriteLine($"[company] {c.EnName} created (company code {c.Code}), owner {u.Phone} member code {u.MemberCode}");
            return Reply.Ok("", "Company created, the activation code was sent by SMS", "تم إنشاء الشركة، وتم إرسال كود التفعيل برسالة");
        }

        static Reply AddStaffMember(Req r)
        {
            var phone = r.Str("Name", "UserName");
            var code = r.Str("ManagerCode")?.Trim();
            if (string.IsNullOrWhiteSpace(phone) || string.IsNullOrEmpty(r.Str("Password")))
                return Reply.Fail("Phone number and password are required", "رقم الهاتف وكلمة المرور مطلوبان");
            if (r.S.Users.Any(u => u.Phone == phone)) return Reply.Fail("This phone number is already registered", "رقم الهاتف مسجل من قبل");
            var manager = r.S.Users.FirstOrDefault(u => u.MemberCode == code);
            var c = manager != null ? r.S.CompanyOf(manager) : r.S.Companies.FirstOrDefault(x => x.Code == code);
            if (c == null) return Reply.Fail("The manager code is not correct", "كود المدير غير صحيح");
            var u = NewUser(r, c, phone, r.Str("Password"), 2);
            u.ManagerId = manager?.Id ?? c.OwnerId;
            // The page sends the member's name in both Branch and Department.
            u.Name = r.Str("Branch", "Department") ?? phone; u.ArName = u.Name; u.JobTitle = r.Str("Position"); u.Email = r.Str("Email");
            if (FromBase64(r.Str("Logo")) is byte[] pic) u.PicPath = Keep(r.S, "ProfilePictures", $"/{u.Id}.jpg", pic);
            Console.WriteLine($"[staff] {u.Phone} joined {c.EnName} under account {u.ManagerId}, member code {u.MemberCode}");
            return Reply.Ok("", "Account created, the activation code was sent by SMS", "تم إنشاء الحساب، وتم إرسال كود التفعيل برسالة");
        }

        static Reply Activation(Req r)
        {
            // The app posts one field whose name depends on its BaseModel type: any field holding the code is taken.
            var code = r.Fields.Values.FirstOrDefault(v => v != null && v.Trim() == r.User.ActivationCode)
                ?? r.Fields.Values.FirstOrDefault(v => !string.IsNullOrWhiteSpace(v));
            if (code?.Trim() != r.User.ActivationCode) return Reply.Fail("The activation code is not correct", "كود التفعيل غير صحيح");
            r.User.IsActivated = true;
            return Reply.Ok("", "Your account is activated", "تم تفعيل حسابك");
        }

        static Reply ResendActivation(Req r)
        {
            r.User.ActivationCode = r.S.NewCode(4);
            Store.Sms(r.User.Phone, "ObreRel activation code: " + r.User.ActivationCode);
            return Reply.Ok("", "The activation code was sent again", "تم إرسال كود التفعيل مرة أخرى");
        }

        static Reply ForgetPassword(Req r)
        {
            var phone = r.Str("LandLineNumber", "PhoneNumber", "MobileNumber");
            var u = r.S.Users.FirstOrDefault(x => x.Phone == phone);
            if (u == null) return Reply.Fail("This phone number is not registered", "رقم الهاتف غير مسجل");
            u.Password = r.S.NewCode(6);
            Store.Sms(u.Phone, "ObreRel new password: " + u.Password);
            return Reply.Ok("", "A new password was sent to your phone", "تم إرسال كلمة مرور جديدة إلى هاتفك");
        }

        static Reply ChangePassword(Req r)
        {
            if (r.Str("oldpass") != r.User.Password) return Reply.Fail("The old password is not correct", "كلمة المرور القديمة غير صحيحة");
            if (string.IsNullOrEmpty(r.Str("NewPassword"))) return Reply.Fail("Enter the new password", "أدخل كلمة المرور الجديدة");
            r.User.Password = r.Str("NewPassword");
            return Reply.Ok("", "Password changed", "تم تغيير كلمة المرور");
        }

        static Reply ChangePhoneNumber(Req r)
        {
            var phone = r.Str("PhoneNumber");
            if (r.Str("Password") != r.User.Password) return Reply.Fail("The password is not correct", "كلمة المرور غير صحيحة");
            if (string.IsNullOrWhiteSpace(phone)) return Reply.Fail("Enter the phone number", "أدخل رقم الهاتف");
            if (r.S.Users.Any(u => u.Phone == phone && u != r.User)) return Reply.Fail("This phone number is already registered", "رقم الهاتف مسجل من قبل");
            r.User.Phone = phone;
            r.User.IsActivated = false;
            r.User.ActivationCode = r.S.NewCode(4);
            Store.Sms(phone, "ObreRel activation code: " + r.User.ActivationCode);
            return Reply.Ok("", "Phone number changed, the activation code was sent by SMS", "تم تغيير رقم الهاتف، وتم إرسال كود التفعيل");
        }

        static Reply EditProfile(Req r)
        {
            var u = r.User;
            if (r.Has("ArName")) { u.ArName = r.Str("ArName"); u.Name = u.ArName; }
            if (r.Fields.ContainsKey("OwnerName")) u.JobTitle = r.Str("OwnerName");
            if (r.Has("email")) u.Email = r.Str("email");
            if (FromBase64(r.Str("Logo")) is byte[] pic) u.PicPath = Keep(r.S, "ProfilePictures", $"/{u.Id}.jpg", pic);
            return Reply.Ok("", "Profile saved", "تم حفظ الملف الشخصي");
        }

        static Reply EditCompanyProfile(Req r)
        {
            var c = r.S.CompanyOf(r.User);
            if (r.User.AccountType != 1) return Reply.Fail("Only the company owner can edit the company", "تعديل الشركة لصاحبها فقط");
            if (r.Has("EnName")) c.EnName = r.Str("EnName");
            if (r.Has("ArName")) c.ArName = r.Str("ArName");
            if (r.Fields.ContainsKey("HRmail")) c.HREmail = r.Str("HRmail");
            if (r.IntN("contID") is int cont && cont > 0) c.CountryId = cont;
            if (r.IntN("catID") is int cat && cat > 0) c.CategoryId = cat;
            if (r.IntN("numEmp") is int num && num > 0) c.NumberOfEmployee = num;
            if (r.Bool("Daily") is bool daily) c.IsAutomatedDailyReport = daily;
            if (FromBase64(r.Str("Logo")) is byte[] logo) c.LogoPath = Keep(r.S, "Logos", $"/{c.Id}.jpg", logo);
            return Reply.Ok("", "Company saved", "تم حفظ بيانات الشركة");
        }

        static object RegisterSettings() => new
        {
            Categories = Store.Categories.Select(c => new { Id = c.Id, ArName = c.Ar, EnName = c.En, CreationDate = (DateTime?)null, UpdateDate = (DateTime?)null, IsDeleted = false }),
            Countries = Store.Countries.Select(c => new { Id = c.Id, ArName = c.Ar, EnName = c.En, CreationDate = (DateTime?)null, UpdateDate = (DateTime?)null, IsDeleted = false, CountryCode = c.Code, CountryFlag = (string)null }),
            Package = Store.Packages.Select(p => new
            {
                PackageID = p.Id, Price = p.Price, NoOfUsers = p.Users, CreationUserID = (int?)null, UpdatedUserID = (int?)null,
                CreationDate = (DateTime?)null, UpdatedDate = (DateTime?)null, IsActive = true, SmallImage = (string)null, LargeImage = (string)null,
                ArabicTitle = p.Ar, EnglishTitle = p.En, ArabicDescription = $"حتى {p.Users} مستخدم", EnglishDescription = $"Up to {p.Users} users",
            }),
        };

        static Reply OrderState(Req r)
        {
            var c = r.S.CompanyOf(r.User);
            var p = Store.Packages.FirstOrDefault(x => x.Id == c.PackageID);
            int used = r.S.CompanyUsers(r.User).Count();
            var end = c.StartDate.AddYears(1);
            var order = r.S.Orders.LastOrDefault(o => o.CompanyId == c.Id);
            return Reply.Ok(new[] { new
            {
                TotalUserNo = p.Users, UsedeUserNo = used, RemainUserNo = Math.Max(0, p.Users - used), NoOfUsers = p.Users,
                StartDate = c.StartDate, EndDate = end, RemainDays = Math.Max(0, (int)(end - DateTime.Now).TotalDays),
                PackageID = c.PackageID, OrderId = order?.Id,
            } });
        }

        static Reply AddRequest(Req r)
        {
            var o = new OrderRequest
            {
                Id = r.S.NextId(), CompanyId = r.User.CompanyId, ById = r.User.Id, PackageID = r.Int("pacID"), CountryId = r.Int("contID"),
                CategoryId = r.Int("catID"), NumberOfEmployee = r.Int("numEmp"), ArCompany = r.Str("Arcom"), EnCompany = r.Str("Encom"),
                ArName = r.Str("ArName"), EnName = r.Str("EnName"), Notes = r.Str("notes"), HREmail = r.Str("HRmail"), Phone = r.Str("Phone"), Date = Now(),
            };
            if (!Store.Packages.Any(p => p.Id == o.PackageID)) return Reply.Fail("Choose a package", "اختر الباقة");
            r.S.Orders.Add(o);
            Console.WriteLine($"[order] request {o.Id}: company {o.EnCompany} asks for package {o.PackageID} ({o.Phone}); notes: {o.Notes}");
            return Reply.Ok("", "Your request was sent, we will contact you", "تم إرسال طلبك وسيتم التواصل معك");
        }

        static Reply AddTeamMember(Req r)
        {
            var code = r.Str("code")?.Trim();
            var m = r.S.CompanyUsers(r.User).FirstOrDefault(u => u.MemberCode == code && u != r.User);
            if (m == null) return Reply.Fail("No member has this code", "لا يوجد عضو بهذا الكود");
            m.ManagerId = r.User.Id;
            return Reply.Ok("", "Member added to your team", "تمت إضافة العضو إلى فريقك");
        }

        static Reply RemoveTeamMember(Req r)
        {
            var m = r.S.CompanyUsers(r.User).FirstOrDefault(u => u.Id == r.Int("memberId") && u.ManagerId == r.User.Id);
            if (m == null) return Reply.Fail("This member is not in your team", "هذا العضو ليس في فريقك");
            m.ManagerId = r.S.CompanyOf(r.User).OwnerId;
            return Reply.Ok("", "Member removed from your team", "تمت إزالة العضو من فريقك");
        }

        static Reply SendReport(Req r)
        {
            var c = r.S.CompanyOf(r.User);
            var text = r.Str("userContacts") ?? "";
            r.S.Reports.Add((r.User.Id, text, Now()));
            var lines = new List<string>();
            try
            {
                foreach (var row in Newtonsoft.Json.Linq.JArray.Parse(text))
                    lines.Add($"{row["Contact_DisplayName"]}: {row["TotalProgress"]}% progress, {row["NumberOfTasks"]} tasks, {row["tasksinDanger"]} in danger");
            }
            catch (Exception) { lines.Add(text); }
            Console.WriteLine($"[mail to {c.HREmail ?? c.Email}] Performance report from {r.User.Name}:\n  " + string.Join("\n  ", lines));
            return Reply.Ok("", "The report was sent", "تم إرسال التقرير");
        }

        /// <summary>The members whose performance the caller follows: the whole company for the owner, else the caller's sub-team.</summary>
        static IEnumerable<User> TeamOf(Store s, User u) =>
            s.CompanyUsers(u).Where(x => x.Id != u.Id && (u.AccountType == 1 || x.ManagerId == u.Id));

        static object ProfileOf(Store s, User u)
        {
            var c = s.CompanyOf(u);
            var country = Store.Countries.FirstOrDefault(x => x.Id == c.CountryId);
            var owner = s.UserById(c.OwnerId);
            var userPic = Base64Of(s, "ProfilePictures", u.PicPath);
            var logo = Base64Of(s, "Logos", c.LogoPath);
            return new
            {
                UserName = u.Phone, PhoneNumber = u.Phone, ArName = u.ArName, EnName = u.Name, OwnerName = owner?.Name,
                Logo = u.AccountType == 1 ? logo : userPic, OwnerPic = userPic, companyPic = logo,
                CountryId = (int?)c.CountryId, CountryEnNAME = country.En, CountryArName = country.Ar, CategoryId = (int?)c.CategoryId,
                NumberOfEmployee = (int?)c.NumberOfEmployee, AdminActivated = true, AccessToken = u.Token, IsActivated = u.IsActivated,
                CompanyCode = c.Code, Accid = u.Id, AccountType = u.AccountType, MobileKey = u.MobileKey, MobileType = u.MobileType,
                MemberCode = u.MemberCode, ManagerId = (int?)u.ManagerId,
                Email = u.Email, HREmail = c.HREmail, PackageID = (int?)c.PackageID, IsLeader = (bool?)s.Users.Any(x => x.ManagerId == u.Id),
                CompanyArName = c.ArName, CompanyEnName = c.EnName, JobTitleStr = u.JobTitle, IsAutomatedDailyReport = (bool?)c.IsAutomatedDailyReport,
                OrderId = s.Orders.LastOrDefault(o => o.CompanyId == c.Id)?.Id,
            };
        }

        /// <summary>A company member as the contact, team-member and performance rows read it.</summary>
        static object ContactRow(Store s, User u, DateTime? from, DateTime? to)
        {
            var pic = Base64Of(s, "ProfilePictures", u.PicPath);
            var leader = s.Users.Any(x => x.ManagerId == u.Id);
            int? total = null, danger = null, count = null, team = null;
            if (from != null)
            {
                var mine = Live(s).Where(a => a.UserId == u.Id && a.Assigned.Date >= from.Value.Date && a.Assigned.Date <= to.Value.Date).ToList();
                count = mine.Count;
                total = mine.Count == 0 ? 0 : (int)Math.Round(mine.Average(a => a.Ameter));
                danger = mine.Count(a => a.Ameter < 100 && s.TaskById(a.TaskId).End is DateTime e && e < DateTime.Now.AddDays(1));
                team = s.Users.Count(x => x.ManagerId == u.Id);
            }
            return new
            {
                Contact_ID = u.Id, AccId = u.Id, Contact_DisplayName = u.Name, EnglishName = u.Name, ArName = u.ArName,
                Contact_Number = u.Phone, Contact_Postion = u.JobTitle, Contact_Image = pic, Pic = pic,
                UniqueMemberId = u.MemberCode, LeaderColor = leader ? "#2196F3" : "#00FFFFFF", LastActionDate = (DateTime?)u.LastAction,
                TotalProgress = total, tasksinDanger = danger, NumberOfTasks = count, numOfTeam = team,
            };
        }
    }
}
