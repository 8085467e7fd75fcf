# The application's own R script, shipped in <AppHome>\R\ and sourced by BOINtrialConductor:
# next.comb2_for_winAPP() gives the next dose of the MTD contour (waterfall) design and prints it
# on one line as (a,b). Subtrial s runs along row s (drug A at level s) over drug B levels 1..k_s,
# k_1 = K, k_s = the MTD column row s-1 ended with; it has ncohort[s] cohorts of cohortsize.
# Needs next.subtrial2() (next.subtrial2_for_winApp.R).
next.comb2_for_winAPP <- function(target, npts, ntox, dose.curr, ncohort, cohortsize, n.earlystop = 100,
                                  p.saf = 0.6 * target, p.tox = 1.4 * target, cutoff.eli = 0.95,
                                  extrasafe = FALSE, offset = 0.05)
{
    J <- nrow(npts); K <- ncol(npts)
    s <- dose.curr[1]; b <- dose.curr[2]
    lambda_e <- log((1 - p.saf) / (1 - target)) / log(target * (1 - p.saf) / (p.saf * (1 - target)))
    lambda_d <- log((1 - target) / (1 - p.tox)) / log(p.tox * (1 - target) / (target * (1 - p.tox)))

    # Elimination as in next.comb
    elim <- matrix(FALSE, J, K)
    for (i in 1:J) for (j in 1:K)
        if (npts[i, j] >= 3 && 1 - pbeta(target, ntox[i, j] + 1, npts[i, j] - ntox[i, j] + 1) > cutoff.eli)
            elim[i:J, j:K] <- TRUE
    if (extrasafe && npts[1, 1] >= 3 &&
        1 - pbeta(target, ntox[1, 1] + 1, npts[1, 1] - ntox[1, 1] + 1) > cutoff.eli - offset)
        elim[1, 1] <- TRUE
    if (elim[1, 1])
        return(invisible(cat("Terminate the trial because the lowest dose is overly toxic\n")))
    if (elim[s, 1])
        return(invisible(cat("Terminate the trial because there are no more subtrials: the lowest dose of subtrial",
                             s, "is overly toxic\n")))

    # Subtrial s is over when its cohorts are used or n.earlystop is reached at the current dose
    if (sum(npts[s, ]) >= ncohort[s] * cohortsize || npts[s, b] >= n.earlystop) {
        if (s >= min(J, length(ncohort)))
            return(invisible(cat("Terminate the trial due to exhausting all subtrials\n")))
        d <- next.subtrial2(target, npts, ntox, s, elim)$dose
        if (is.null(d))
            return(invisible(cat("Terminate the trial because there are no more subtrials: no drug B level is left\n")))
        return(invisible(cat(sprintf("Subtrial %d is over; start subtrial %d at dose combination (%d,%d)\n",
                                     s, s + 1, d[1], d[2]))))
    }

    # One-dimensional BOIN within the subtrial
    k <- if (s == 1) K else next.subtrial2(target, npts, ntox, s - 1, elim)$k
    rate <- ntox[s, b] / npts[s, b]
    if (rate <= lambda_e && b < k && !elim[s, b + 1]) b <- b + 1 else
    if (rate >= lambda_d && b > 1) b <- b - 1
    cat(sprintf("The next dose combination is (%d,%d)\n", s, b))
}
